/*
 * Status as deserialized from the timeline; setting CreatedAt also parses it into a UTC
 * CreatedDate.
 */
namespace MessageGrabber
{
    using System;
    using System.Globalization;

    public class Status
    {
        private string _createdAt;

        public string CreatedAt
        {
            get { return _createdAt; }
            set
            {
                _createdAt = value;
                // Expects the fixed layout of day name, month name, day, time, offset and year,
                // read with the invariant culture, and converts the result to UTC; a string in any
                // other shape throws FormatException.
                CreatedDate = DateTime.ParseExact(value, "ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture).ToUniversalTime();
            }
        }

        public DateTime CreatedDate { get; set; }

        public string IdStr { get; set; }

        public string Text { get; set; }

        public User User { get; set; }

        public Entities Entities { get; set; }
    }
}
