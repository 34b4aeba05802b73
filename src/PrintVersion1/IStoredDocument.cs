namespace PrintVersion1
{
	/// <summary>
	/// A document stored on the server, handed in by the caller as Document.ServerDoc.
	/// </summary>
	public interface IStoredDocument
	{
		uint PageCount { get; set; }
		string Extension { get; set; }
		string Author { get; set; }
		void Add(string path, bool deleteFile);
	}
}
