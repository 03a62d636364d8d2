using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObsaDex.CloudServices.Api.Apis.Upload;
using ObsaDex.CloudServices.Api.Models;
using ObsaDex.CloudServices.Api.OAuth;
using ObsaDex.CloudServices.Sdk.Common;
using SystemWrapper.IO;

namespace ObsaDex.CloudServices.Api.Clients.Upload
{
	/// <summary>
	/// Uploads streams in fixed-size chunks through a bounded queue drained by parallel workers,
	/// then asks the service to complete the file and re-sends whatever chunks it reports missing.
	/// Progress state lives in instance fields, so one instance should run one upload at a time.
	/// </summary>
	public class StorageClient : IStorageClient
	{
		public event EventHandler<UploadProgressEventArgs> UploadProgressChanged;
		public event EventHandler<UploadCompletedEventArgs> UploadCompleted;

		/// <summary>
		/// 4194304 bytes is 4 MiB; ChunkSize may be set lower but never above this.
		/// </summary>
		public static readonly int MaxChunkSize = 4194304;
		public static readonly int DefaultNumUploadThreads = 4;
		public static readonly int DefaultMaxUploadRetries = 3;
		public static readonly int MaxNumChunksPerRequest = 16;
		/// <summary>
		/// 4 * 16 = 64 chunks, which is the upper bound on queue capacity no matter how many
		/// threads are configured.
		/// </summary>
		public static readonly int DefaultMaxQueuedChunks = DefaultNumUploadThreads * MaxNumChunksPerRequest;

		private int _chunkSize;
		public int ChunkSize
		{
			get { return _chunkSize; }
			set
			{
				// Only the upper bound is checked; zero or negative values are accepted here and
				// would fail later when chunk counts are divided by ChunkSize.
				if (value > MaxChunkSize)
				{
					throw new ArgumentOutOfRangeException("value", string.Format("The max chunk size allowed is {0}", MaxChunkSize));
				}
				_chunkSize = value;
			}
		}

		/// <summary>
		/// The max number of chunks queued for upload. Beyond this, the chunk queue will block.
		/// </summary>
		/// <remarks>
		/// Only change this value if you're tweaking upload buffer settings. Typically, the default value is fine.
		/// </remarks>
		public int MaxQueuedChunks { get; set; }

		/// <summary>
		/// The max number of threads to use while uploading a file.
		/// </summary>
		public int NumUploadThreads { get; set; }

		/// <summary>
		/// The max number of attempts we'll make to upload missing chunks for a given upload. We need this throttle
		/// to ensure that an exception in the api(s) doesn't cause us to repeatedly upload data that was already uploaded.
		/// </summary>
		public int MaxUploadRetries { get; set; }

		private readonly string _storageApiBaseUrl;

		private readonly IOauth2AccessTokenProvider _accessTokenProvider;
		private readonly IObsaDexStorageApi _obsadexStorageApi;

		protected virtual void OnUploadProgressChanged(UploadProgressEventArgs e)
		{
			// Copying the delegate to a local first means a handler unsubscribed on another thread
			// cannot null it between the check and the call.
			EventHandler<UploadProgressEventArgs> handler = UploadProgressChanged;
			if (handler != null) handler(this, e);
		}

		protected virtual void OnUploadComplete(UploadCompletedEventArgs e)
		{
			EventHandler<UploadCompletedEventArgs> handler = UploadCompleted;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// Create a StorageClient using the specified API base URL and authentication credentials.
		/// </summary>
		/// <param name="storageApiBaseUrl">The base URL for the storage API</param>
		/// <param name="accessTokenProvider">The credentials to use when authenticating with the storage api. Cannot be null.</param>
		public StorageClient(IOauth2AccessTokenProvider accessTokenProvider, string storageApiBaseUrl = null)
		{
			// Defaults are set before the null check, so they are in place even on the path that
			// throws.
			ChunkSize = StorageClient.MaxChunkSize;
			MaxQueuedChunks = StorageClient.DefaultMaxQueuedChunks;
			NumUploadThreads = StorageClient.DefaultNumUploadThreads;
			MaxUploadRetries = StorageClient.DefaultMaxUploadRetries;

			if (accessTokenProvider == null)
			{
				throw new InvalidOperationException("AccessTokenProvider cannot be null");
			}

			_storageApiBaseUrl = storageApiBaseUrl ?? ApiUrls.StorageBaseUrl;
			_accessTokenProvider = accessTokenProvider;
			_obsadexStorageApi = new ObsaDexStorageApi(_accessTokenProvider, _storageApiBaseUrl);
		}

		public ObsaDexFile Upload(string filePath)
		{
			return Upload(filePath, 1);
		}

		/// <summary>
		/// Upload the specified file using up to chunksPerRequest chunks per API request
		/// </summary>
		/// <param name="filePath">The path to the file to upload</param>
		/// <param name="chunksPerRequest">The number of chunks to send in a single API request</param>
		/// <returns>The uploaded file</returns>
		public ObsaDexFile Upload(string filePath, uint chunksPerRequest)
		{
			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException(string.Format("Could not find file {0} to upload", filePath));
			}

			// The using block disposes the file stream once every upload round is done.
			using (var fileStream = File.OpenRead(filePath))
			{
				var fileInfo = new FileInfo(filePath);
				return Upload(fileStream, fileInfo.Name, chunksPerRequest);
			}
		}

		public ObsaDexFile Upload(Stream stream, string fileName)
		{
			return Upload(stream, fileName, 1);
		}

		/// <summary>
		/// Upload the stream as the specified file name using up to chunksPerRequest chunks per API request
		/// </summary>
		/// <param name="stream">The stream to upload. Must be a type that supports the CanRead and CanSeek operations.</param>
		/// <param name="fileName">The name to assign the uploaded file</param>
		/// <param name="chunksPerRequest">The number of chunks to send in a single API request</param>
		/// <returns>The uploaded file</returns>
		public ObsaDexFile Upload(Stream stream, string fileName, uint chunksPerRequest)
		{
			// The stream must be seekable because Length is read up front and each chunk is read
			// by seeking to Index * ChunkSize, including on retries.
			if (!stream.CanRead || !stream.CanSeek)
				throw new ArgumentException("Unsupported stream type given.");

			if (chunksPerRequest < 1)
				throw new ArgumentException("chunks per request cannot be less than 1");

			var obsaDexFile = _obsadexStorageApi.NewUpload(fileName);
			var fileId = obsaDexFile.FileId;

			// These fields are shared by the worker tasks for progress reporting, so they are
			// reset at the start of each upload.
			_fileName = fileName;
			_totalBytes = stream.Length;
			_bytesSent = 0;

			OnUploadProgressChanged(new UploadProgressEventArgs(_fileName, _totalBytes, 0));

			// Complete is always sent the full chunk list, while retries upload only the chunks
			// the service reports missing.
			var allChunks = CalculateExpectedChunks(_totalBytes);
			var chunksToUpload = allChunks;

			// With the default of 3, there are at most three upload-and-complete rounds. Any
			// exception other than MissingChunksException leaves the loop straight away.
			for (var attempt = 0; attempt < MaxUploadRetries; attempt++)
			{
				UploadChunks(fileId, stream, chunksToUpload, chunksPerRequest);

				try
				{
					_obsadexStorageApi.Complete(fileId, allChunks);

					OnUploadComplete(new UploadCompletedEventArgs(_fileName));

					var contentUri = GetContentUri(fileId);

					return new ObsaDexFile()
					{
						Id = fileId,
						ContentUrl = contentUri.AbsoluteUri
					};
				}
				catch (MissingChunksException mcex)
				{
					// Retries read the missing chunks again from the same, still open stream.
					chunksToUpload = mcex.MissingChunks;
					continue; // try again to Complete the upload
				}
			}

			throw new UploadFailedException(string.Format("Upload failed exceeded max retry count: {0}", MaxUploadRetries));
		}

		public Task<ObsaDexFile> UploadAsync(string filePath)
		{
			return Task.Factory.StartNew(() => Upload(filePath));
		}

		public Task<ObsaDexFile> UploadAsync(string filePath, uint chunksPerRequest)
		{
			return Task.Factory.StartNew(() => Upload(filePath, chunksPerRequest));
		}

		public Task<ObsaDexFile> UploadAsync(Stream stream, string fileName)
		{
			return Task.Factory.StartNew(() => Upload(stream, fileName));
		}

		public Task<ObsaDexFile> UploadAsync(Stream stream, string fileName, uint chunksPerRequest)
		{
			return Task.Factory.StartNew(() => Upload(stream, fileName, chunksPerRequest));
		}

		public Uri GetContentUri(string fileId)
		{
			if(string.IsNullOrWhiteSpace(fileId))
			{
				throw new ArgumentException("FileId cannot be null or whitespace.", "fileId");
			}

			return _obsadexStorageApi.GetFileMetadata(fileId).ContentUri;
		}

		public ObsaDexFile CreateFileFromUrl(string fileUrl)
		{
			Uri uri;

			if (!Uri.TryCreate(fileUrl, UriKind.Absolute, out uri))
				throw new ArgumentException("fileUrl must be a valid URI.", "fileUrl");

			var result = _obsadexStorageApi.NewUploadFromUrl(fileUrl);

			return new ObsaDexFile
			{
				Id = result.FileId,
				ContentUrl = result.FileUri
			};
		}

		public bool IsFileComplete(string fileId)
		{
			if (string.IsNullOrWhiteSpace(fileId))
			{
				throw new ArgumentException("FileId cannot be null or whitespace.", "fileId");
			}

			var fileMetadata = _obsadexStorageApi.GetFileMetadata(fileId);
			return fileMetadata.IsComplete;

		}

		public Task<bool> IsFileCompleteAsync(string fileId)
		{
			if (string.IsNullOrWhiteSpace(fileId))
			{
				throw new ArgumentException("FileId cannot be null or whitespace.", "fileId");
			}

			return _obsadexStorageApi.GetFileMetadataAsync(fileId).ContinueWith(result => result.Result.IsComplete);
		}

		public ObsaDexFile CopyFile(string existingFileId)
		{
			if (string.IsNullOrWhiteSpace(existingFileId))
			{
				throw new ArgumentException("existingFileId cannot be null or whitespace.", "existingFileId");
			}

			var result = _obsadexStorageApi.CopyFile(existingFileId);

			return new ObsaDexFile
			{
				ContentUrl = result.FileUri,
				Id = result.FileId
			};
		}

		public Task<ObsaDexFile> CopyFileAsync(string existingFileId)
		{
			return _obsadexStorageApi.CopyFileAsync(existingFileId)
				.ContinueAndPropagateExceptions(result => new ObsaDexFile
				{
					ContentUrl = result.FileUri,
					Id = result.FileId
				});
		}

		public void DeleteFile(string fileId)
		{
			if (string.IsNullOrWhiteSpace(fileId))
			{
				throw new ArgumentException("FileId cannot be null or whitespace.", "fileId");
			}

			_obsadexStorageApi.DeleteFile(fileId);
		}

		/// <summary>
		/// For example, 10 MiB with 4 MiB chunks gives three chunks of 4, 4 and 2 MiB. An exact
		/// multiple makes the last chunk full size, and zero bytes gives a single empty chunk.
		/// </summary>
		private List<ChunkMetadata> CalculateExpectedChunks(long totalBytes)
		{
			var numChunks = totalBytes / ChunkSize;
			var lastChunkSize = ChunkSize;

			if (totalBytes % ChunkSize != 0 || totalBytes == 0)
			{
				numChunks += 1;
				// The cast is safe because the remainder is smaller than ChunkSize, which is an
				// int.
				lastChunkSize = (int)(totalBytes % ChunkSize);
			}

			var chunks = new List<ChunkMetadata>();

			var i = 0;

			for (; i < numChunks - 1; i++)
			{
				chunks.Add(new ChunkMetadata { Index = i, SizeInBytes = ChunkSize });
			}

			chunks.Add(new ChunkMetadata { Index = i, SizeInBytes = lastChunkSize });

			return chunks;
		}

		private void UploadChunks(string fileId, Stream stream, List<ChunkMetadata> chunks, uint chunksPerRequest)
		{
			// The request size is capped at 16 chunks even if the caller asks for more.
			chunksPerRequest = (uint)Math.Min(chunksPerRequest, StorageClient.MaxNumChunksPerRequest);

			// Limit the chunks queue buffer to the number chunks to send per request multiplied by the num threads.
			// This prevents us from reading more of the input stream than PUT requests we intend to make.
			var chunkQueueCapacity = (int)Math.Min(NumUploadThreads * chunksPerRequest, StorageClient.DefaultMaxQueuedChunks);

			using (var chunkQueue = new BlockingCollection<ChunkData>(chunkQueueCapacity))
			{
				var uploadTasks = StartUploadThreads(chunkQueue, chunks.Count, chunksPerRequest);

				try
				{
					// This is done on the current thread so that it can block while the chunkQueue is full.
					EnqueueChunks(chunkQueue, fileId, stream, chunks);
				}
				finally
				{
					Task.WaitAll(uploadTasks); // Wait for all api tasks to process the chunks before the queue is disposed
				}
			}
		}

		private Task[] StartUploadThreads(BlockingCollection<ChunkData> chunkQueue, int numberOfChunks, uint chunksPerRequest)
		{
			// calculate the number of requests we will need
			var numRequestsNeeded = Math.Ceiling((double)numberOfChunks / chunksPerRequest);

			// only spawn up to our threshold if there are not enough requests to create all the threads
			var maxUploadTasksNeeded = Math.Min(numRequestsNeeded, NumUploadThreads);

			var uploadTasks = new List<Task>();

			for (int i = 0; i < maxUploadTasksNeeded; i++)
			{
				Task task;
				if (chunksPerRequest == 1)
				{
					task = new Task(() => CompleteAddingOnFailure(chunkQueue, () => UploadChunks(chunkQueue)));
				}
				else
				{
					task = new Task(() => CompleteAddingOnFailure(chunkQueue, () => UploadChunksMultiple(chunkQueue, chunksPerRequest)));
				}

				uploadTasks.Add(task);
				task.Start();
			}

			return uploadTasks.ToArray();
		}

		/// <summary>
		/// Runs one upload worker. A failed worker marks the queue complete, so the producer stops
		/// instead of blocking on a full queue that no worker drains any more.
		/// </summary>
		private static void CompleteAddingOnFailure(BlockingCollection<ChunkData> chunkQueue, Action upload)
		{
			try
			{
				upload();
			}
			catch
			{
				chunkQueue.CompleteAdding();
				throw;
			}
		}

		/// <summary>
		/// Read chunk data from the stream and add it to the specified queue
		/// </summary>
		/// <param name="chunkQueue">The queue to add chunks to. This method calls CompleteAdding once all chunks have been enqueued.</param>
		/// <param name="fileId"></param>
		/// <param name="stream">The stream to read chunk data from</param>
		/// <param name="chunks">The chunks to read from the given stream</param>
		private void EnqueueChunks(BlockingCollection<ChunkData> chunkQueue, string fileId, Stream stream, IEnumerable<ChunkMetadata> chunks)
		{
			// The stream stays open for the retry rounds; its owner disposes it.
			try
			{
				foreach (var chunk in chunks)
				{
					// Seeking by index means a missing-chunk list can be sparse and in any order.
					stream.Seek((long)chunk.Index * ChunkSize, SeekOrigin.Begin);

					var chunkBytes = ReadBytes(stream, chunk.SizeInBytes);

					chunkQueue.Add(new ChunkData(fileId, chunk.Index, chunkBytes));
				}
			}
			finally
			{
				// Also when reading fails, so the worker tasks stop once the queue is empty.
				chunkQueue.CompleteAdding();
			}
		}

		private void UploadChunksMultiple(BlockingCollection<ChunkData> chunkQueue, uint maxChunksPerRequest)
		{

			var opTimeoutInMs = 100;

			// IsCompleted becomes true only after CompleteAdding has been called and the queue is
			// empty.
			while (!chunkQueue.IsCompleted)
			{
				var chunksToUpload = new List<ChunkData>();
				var bytesInRequest = 0;

				for (var i = 0; i < maxChunksPerRequest; i++)
				{
					ChunkData chunk;
					if (!chunkQueue.TryTake(out chunk,opTimeoutInMs))
						break;

					chunksToUpload.Add(chunk);
					bytesInRequest += chunk.Size;
				}

				if(!chunksToUpload.Any())
				{
					// Each empty poll waits 100 ms longer than the previous one, so an idle worker
					// backs off.
					opTimeoutInMs = opTimeoutInMs + 100;
					continue;
				}

				UploadMultipleChunks(_obsadexStorageApi, chunksToUpload);

				// Several workers update _bytesSent, so each adds to it atomically.
				var bytesSent = Interlocked.Add(ref _bytesSent, bytesInRequest);
				OnUploadProgressChanged(new UploadProgressEventArgs(_fileName, _totalBytes, bytesSent));
			}
		}

		private void UploadChunks(BlockingCollection<ChunkData> chunkQueue)
		{
			var opTimeoutInMs = 100;
			ChunkData chunk;
			while (!chunkQueue.IsCompleted)
			{
				// The outer loop keeps polling after a timeout until the producer has called
				// CompleteAdding.
				while (chunkQueue.TryTake(out chunk, opTimeoutInMs))
				{
					UploadChunk(_obsadexStorageApi, chunk);

					var bytesSent = Interlocked.Add(ref _bytesSent, chunk.Size);
					OnUploadProgressChanged(new UploadProgressEventArgs(_fileName, _totalBytes, bytesSent));
				}
			}
		}

		private static void UploadChunk(IObsaDexStorageApi storageApi, ChunkData chunkData)
		{
			try
			{
				var chunkStreamWrapper = new MemoryStreamWrap(chunkData.GetChunkStream());
				storageApi.UploadFileChunk(chunkData.FileId, chunkData.Index, chunkStreamWrapper, chunkData.Size);
			}
			catch(StorageApiException sAex)
			{
				// Service errors become UploadFailedException, which reaches Task.WaitAll as an
				// AggregateException.
				throw new UploadFailedException(sAex.Message, sAex);
			}
		}

		private static void UploadMultipleChunks(IObsaDexStorageApi storageApi, IEnumerable<ChunkData> chunks)
		{
			// ChunkMetadata is used as the dictionary key, so duplicate detection depends on its
			// equality, which is defined elsewhere.
			var chunksDictionary = chunks.ToDictionary(chunkData => new ChunkMetadata {Index = chunkData.Index, SizeInBytes = chunkData.Size}, 
				chunkData => (IStreamWrap)new MemoryStreamWrap(chunkData.GetChunkStream()));

			try
			{
				// The list always has at least one chunk because the caller skips empty batches.
				var fileId = chunks.First().FileId; // All chunks being uploaded have the same file id association.
			
				storageApi.UploadFileChunkMultiple(fileId, chunksDictionary);
			}
			catch (StorageApiException sAex)
			{
				throw new UploadFailedException(sAex.Message, sAex);
			}
		}

		private static byte[] ReadBytes(Stream stream, int bytes)
		{
			var data = new byte[bytes];
			var offset = 0;

			// Stream.Read may return fewer bytes than requested, so the method keeps reading until
			// the whole chunk is filled.
			while (offset < bytes)
			{
				var numBytesRead = stream.Read(data, offset, bytes-offset);

				//this should happen if we try to read more bytes than the stream holds
				if (numBytesRead == 0){
					// The message reports the total expected bytes, not the bytes still remaining.
					throw new ArgumentException(string.Format("Expected stream to contain {0} more bytes, but hit end of stream after {1} bytes", bytes, offset));
				}

				offset += numBytesRead;
			}

			return data;
		}
		private string _fileName;
		private long _totalBytes;
		private long _bytesSent;
	}
}
