/*
 * Holds the input to sign as an in-memory byte array, a file path, or a supplied stream. IsStream
 * is true for the last two, and then GetData returns null while OpenStream provides the bytes.
 */
using System.IO;

namespace Org.Melrotor.MisaTo.API_Firma
{
	public class DataToSign
	{
		private bool isStream;
		private Stream altStream;
		private byte[] data;
		private string fileName;

		public bool IsStream()
		{
			return isStream;
		}

		/// <summary>
		/// Returns the same supplied stream on every call. Otherwise it opens a new read-only
		/// FileStream on fileName, which the caller must dispose.
		/// </summary>
		public Stream OpenStream()
		{
			if (altStream != null)
			{
				return altStream;
			}
			return new FileStream(fileName, FileMode.Open, FileAccess.Read);
		}

		public byte[] GetData()
		{
			return data;
		}

		public string FileName
		{
			get
			{
				return fileName;
			}
		}

		public DataToSign(byte[] data)
		{
			isStream = false;
			fileName = null;
			this.data = data;
		}

		public DataToSign(string fileName)
		{
			isStream = true;
			this.fileName = fileName;
			data = null;
		}

		public DataToSign(Stream s)
		{
			isStream = true;
			fileName = null;
			altStream = s;
			data = null;
		}


		public IOStreams outStreams = new IOStreams();
	}
}
