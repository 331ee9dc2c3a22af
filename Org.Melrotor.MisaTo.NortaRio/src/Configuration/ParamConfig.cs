/*
 * Splits a command-line array into plain commands and named parameters: an argument starting with
 * '-' opens a parameter, and the non-dash arguments after it become its values. "--" ends parsing
 * and all later arguments go to commands.
 */
using System;
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.NortaRio.Configuration
{
	public class ParamConfig
	{
		public List<Param> Params = new List<Param>();
		public List<String> commands = new List<String>();

		/// <summary>
		/// For example, ["build","-v","x","--out","y"] gives commands [build] and parameters v:[x]
		/// and out:[y].
		/// </summary>
		public static ParamConfig getParams(String[] cad)
		{
			ParamConfig param = new ParamConfig();
			int i = 0;
			bool paramRead = false;
			Param p = null;

			while (cad.Length > i)
			{
				String pSt = cad[i++];
				if (pSt == "--") break;
				if (!paramRead)
				{
					if (!isParam(pSt))
					{
						param.commands.Add(pSt);
					}
					else
					{
						p = new Param();
						paramRead = true;
						p.nParam = fixParam(pSt);
					}
				}
				else
				{
					if (!isParam(pSt))
					{
						p.command.Add(pSt);
					}
					else
					{
						paramRead = false;
						param.Params.Add(p);
						// Steps back so the dash argument that closed the previous parameter is
						// read again and opens the next one.
						i--;
					}
				}
			}
			// Keeps the last parameter, which is still open when the array ends or when "--" stops
			// the loop.
			if (paramRead)
				param.Params.Add(p);

			while (cad.Length > i)
				param.commands.Add(cad[i++]);

			return param;
		}

		private static bool isParam(string pSt)
		{
			if (pSt.Length == 0)
				return false;

			if (pSt[0] == '-')
				return true;
			else
				return false;
		}

		/// <summary>
		/// Strips one or two leading dashes, so "--out" gives "out", "-" gives "" and "---x" gives
		/// "-x".
		/// </summary>
		private static string fixParam(string pSt)
		{
			if (pSt.Length == 0)
				return pSt;

			if (pSt[0] == '-')
			{
				if (pSt.Length == 1)
					return "";
				else if (pSt[1] == '-')
				{
					if (pSt.Length == 2)
						return "";
					else
						return pSt.Substring(2);
				}
				else
					return pSt.Substring(1);
			}
			else
				return pSt;
		}
	}
	public class Param
	{
		public string nParam;
		public List<String> command = new List<String>();
	}
}
