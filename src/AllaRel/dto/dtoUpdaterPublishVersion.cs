/*
 * Holds one published version entry: a revocation flag, the version text, the full setup and two
 * maps of diff packages keyed by string.
 */
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using System;
using System.Collections.Generic;

namespace AllaRel.dto
{
	public class dtoUpdaterPublishVersion
	{
		public bool IsRevoked { get; set; }
		public string Version { get; set; }
		public dtoPublishFile FullSetup { get; set; }
		public Dictionary<string, dtoPublishFile> DiffFrom { get; set; }
		public Dictionary<string, dtoPublishFile> DiffFromV2 { get; set; }
		public Version VersionObj
		{
			get
			{
				try
				{
					return new Version(Version);
				}
				catch (Exception)
				{
					// Null or unparsable text yields 0.0.0, which has no revision part.
					return new Version(0, 0, 0);
				}
			}
		}
	}
}
