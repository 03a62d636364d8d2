// Stand-in for the SystemWrapper package (not served here): only the stream wrapper members that
// part 004 calls.
using System.IO;

namespace SystemWrapper.IO
{
    /// <summary>Wraps a stream so that callers can be handed an interface.</summary>
    public interface IStreamWrap
    {
        Stream StreamInstance { get; }
    }

    public class MemoryStreamWrap : IStreamWrap
    {
        public MemoryStreamWrap(MemoryStream stream)
        {
            StreamInstance = stream;
        }

        public Stream StreamInstance { get; }
    }
}
