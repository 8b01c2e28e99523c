/*
 * Holds a serializable description of one media item passed between host and controller: a URL, a
 * file name, a caption, a description, a content type, tags, and a key/value map for extra
 * information whose keys ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obvivia.Interfaces.MediaExchange
{
	[Serializable]
	public sealed class MediaStream
	{
		private string sUrl = string.Empty;
		private string sFileName = string.Empty;
		private string sCaption = string.Empty;
		private string sDescription = string.Empty;
		private string sContentType = "image/jpeg";
		private string[] sTags = new string[0];
		private Dictionary<string, string> lstInfo = new Dictionary<string,string>();

		public MediaStream( Uri Target, string TargetName )
		{
			// OriginalString keeps the URL exactly as it was given. Caption and file name both
			// start as TargetName.
			sUrl = Target.OriginalString;
			sCaption = TargetName;
			sFileName = TargetName;
		}

		public MediaStream( FileInfo TargetFile )
		{
			// Builds a file URL from the full path with System.Uri, which gives "file:///" and the
			// path on both Windows and Unix. Since the URL does not begin with "custom:",
			// RequestStream downloads it directly with WebClient.
			sUrl = new Uri( TargetFile.FullName ).AbsoluteUri;
			sCaption = TargetFile.Name;
			sFileName = TargetFile.Name;

			// Only ".jpg" is matched, in any case. Every other extension keeps the default
			// "image/jpeg".
			switch ( TargetFile.Extension.ToLower() )
			{
				case ".jpg":
					sContentType = "image/jpeg";
					break;
			}
		}

		public string URL
		{
			get { return sUrl; }
		}

		public string Filename
		{
			get { return sFileName; }
		}

		public string Caption
		{
			get { return sCaption; }
			set { sCaption = value; }
		}

		public string Description
		{
			get { return sDescription; }
			set { sDescription = value; }
		}

		public string ContentType
		{
			get { return sContentType; }
			set { sContentType = value; }
		}

		public string[] Tags
		{
			get { return sTags; }
			set { sTags = value; }
		}

		public string GetInformation( string Key )
		{
			// Keys are lowercased, so "Author" and "AUTHOR" address the same entry. A missing key
			// reads as an empty string.
			Key = Key.ToLower();
			if ( !lstInfo.ContainsKey( Key ) )
				return string.Empty;

			return lstInfo[ Key ];
		}

		public void SetInformation( string Key, string Value )
		{
			Key = Key.ToLower();
			if ( lstInfo.ContainsKey( Key ) )
				lstInfo.Remove( Key );

			// A null or empty value only removes the key, so reading it back gives an empty
			// string, the same as a key that was never set.
			if ( !string.IsNullOrEmpty( Value ) )
				lstInfo.Add( Key, Value );
		}
	}
}
