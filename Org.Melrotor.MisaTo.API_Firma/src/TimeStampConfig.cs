/*
 * Holds timestamp settings: whether to request a timestamp, whether a bad one cancels signing, and
 * which server to use. Every Clone form copies both flags. It clones the server with its id kept,
 * or leaves it null when there is none.
 */
using System;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.API_Firma
{
	[CustomSerializable]
	public class TimeStampConfig : ICloneable
	{
		[CustomSerializable]
		public bool cancelIfBadTimeStamp;

		[CustomSerializable]
		public bool useTS;

		[CustomSerializable]
		public TSAServerData server;

		object ICloneable.Clone()
		{
			return Clone(recursive: false);
		}

		public TimeStampConfig Clone()
		{
			return Clone(recursive: false);
		}

		public TimeStampConfig Clone(bool recursive)
		{
			TimeStampConfig timeStampConfig = new TimeStampConfig();
			timeStampConfig.cancelIfBadTimeStamp = cancelIfBadTimeStamp;
			if (server != null)
			{
				timeStampConfig.server = server.Clone();
			}
			timeStampConfig.useTS = useTS;
			return timeStampConfig;
		}
	}
}
