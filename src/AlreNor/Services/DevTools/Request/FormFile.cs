/*
 * Holds a file's bytes, name and MIME type, loaded from a texture, a file path or raw bytes. When
 * no MIME type is given, Init infers it from the text after the name's last dot.
 */
using System;
using System.IO;
using UnityEngine;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.DevTools.Request
{
	public class FormFile
	{
		public FormFile(Texture2D texture, string name = null) : this(texture.GetBytes(), name)
		{
		}

		public FormFile(string path, string name = null)
		{
			Path = path;
			// The default name is the last '/' segment, so "a/b/pic.png" becomes "pic.png".
			name = name ?? path.Split('/').Last();
			Init(GetBytes(Path), name);
		}

		public FormFile(byte[] bytes, string name, string mimeType = null)
		{
			Init(bytes, name, mimeType);
		}

		public string Path { get; private set; }
		public byte[] Bytes { get; private set; }
		public string Name { get; private set; }
		public string MimeType { get; private set; }

		public void Init(byte[] bytes, string name, string mimeType = null)
		{
			if (mimeType == null)
			{
				string[] parts = name.Split('.');
				string extension = parts[parts.Length - 1];
				// The match is case-sensitive, and any other extension, such as "PNG" or "jpg",
				// leaves MimeType null.
				switch (extension)
				{
					case "png":
						mimeType = "image/png";
						break;
					case "json":
						mimeType = "text/json";
						break;
					case "assetbundle":
						mimeType = "text";
						break;
				}
			}
			Bytes = bytes;
			Name = name;
			MimeType = mimeType;
		}

		/// <summary>
		/// Read failures are logged and return null, so Bytes can be null for a bad path.
		/// </summary>
		public static byte[] GetBytes(string path)
		{
			byte[] data = null;
			try
			{
				data = File.ReadAllBytes(path);
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
			return data;
		}
	}
}
