/*
 * Reads a packed texture atlas and the binary metadata describing its sub-images, and gives access
 * to each entry by name or index. The constructor parses the metadata at once and rejects it when
 * the atlas size does not match. Entries keep their source rectangle, trim margins and name;
 * full-size textures are cut out lazily by unpackTexture and cached in the entry array. Source
 * rectangles count y from the top, whereas Unity's pixel calls count from the bottom, so getData
 * and unpackTexture flip y.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Image
{
	public class ImageAtlas
	{
		/// <summary>
		/// One sub-image; trimmed values are the transparent margins cut away when packing, in
		/// pixels.
		/// </summary>
		public struct Entry
		{
			public string name;
			public Rect sourceRect;
			public int trimmedLeft;
			public int trimmedRight;
			public int trimmedTop;
			public int trimmedBottom;
			public Texture2D texture;
			public Color[] data;
		}

		public class TXAParseExeption : Exception
		{
			public TXAParseExeption() : base() { }
			public TXAParseExeption(string message) : base(message) { }
		}
		public class EntryNotFoundException : Exception
		{
			public EntryNotFoundException() : base() { }
			public EntryNotFoundException(string message) : base(message) { }
		}

		protected Texture2D _atlas;
		protected Entry[] _entries;

		public ImageAtlas(Texture2D atlas, byte[] metaData)
		{
			this._atlas = atlas;
			var stream = new MemoryStream(metaData);
			var reader = new BinaryReader(stream);
			parseMetaData(reader);
			reader.Close();
			stream.Close();
		}

		public void UnpackAllTextures()
		{
			for(int i = 0; i < _entries.Length; i++)
			{
				if (_entries[i].texture == null) 
					_entries[i].texture = unpackTexture(_entries[i]);
			}
		}

		public int Count
		{
			get { return _entries.Length; }
		}

		public bool Contains(string name)
		{
			return GetIndex(name) >= 0;
		}

		/// <summary>
		/// Returns -1 for an unknown name, so GetByName and GetSourceRect(string) then throw
		/// IndexOutOfRangeException.
		/// </summary>
		public int GetIndex(string name)
		{
			return Array.FindIndex(_entries, (entry) => { return entry.name == name; });
		}

		public Texture2D GetByIndex(int index)
		{
			if (index < 0 || index >= _entries.Length)
				throw new IndexOutOfRangeException(string.Format("Index mussed be between {0} and {1}", 0, _entries.Length - 1));
			// The cached texture is written back into the array element itself, so the unpacking
			// runs once per entry.
			if (_entries[index].texture == null)
				_entries[index].texture = unpackTexture(_entries[index]);
			return _entries[index].texture;
		}

		public Texture2D GetByName(string name)
		{
			return GetByIndex(GetIndex(name));
		}

		public Rect GetSourceRect(string name)
		{
			return GetSourceRect(GetIndex(name));
		}

		public Rect GetSourceRect(int index)
		{
			if (index < 0 || index >= _entries.Length)
				throw new IndexOutOfRangeException(string.Format("Index mussed be between {0} and {1}", 0, _entries.Length - 1));
			return _entries[index].sourceRect;
		}

		/// <summary>
		/// A missing name gives a default Entry, with null name and zero rect, rather than an
		/// exception.
		/// </summary>
		public Entry GetEntry(string name)
		{
			int index = GetIndex(name);
			if(index >= 0)
			{
				return _entries[index];
			}
			return new Entry();
		}

		/// <summary>
		/// Results keep the order of names and repeat duplicates; one missing name throws before
		/// anything is returned.
		/// </summary>
		public Entry[] GetEntries(params string[] names)
		{
			List<Entry> entries = new List<Entry>();
			foreach (string name in names)
			{
				if (Contains(name))
				{
					entries.Add(Array.Find(_entries, (entry) => { return entry.name == name; }));
				}
				else
				{
					throw new EntryNotFoundException(
						string.Format("The {0} has no entry with the name: {1}", this.GetType().Name, name));
				}
			}
			return entries.ToArray();
		}

		/// <summary>
		/// Layout: width, height and count as Int32, then count rectangles (x, y, w, h), then count
		/// null-terminated names, then count trim sets in the order left, top, right, bottom.
		/// Twelve bytes is the smallest valid header.
		/// </summary>
		private void parseMetaData(BinaryReader data)
		{
			if (data == null || !data.BaseStream.CanRead || data.BaseStream.Length < 12)
				throw new TXAParseExeption("Metadata missing or currupt!");

			int width = data.ReadInt32();
			int height = data.ReadInt32();
			if (_atlas == null)
				throw new TXAParseExeption("Altlas texture missing!");
			if (_atlas.width != width || _atlas.height != height)
				throw new TXAParseExeption(
					string.Format(
						"Dimension miss match! Expected {0}x{1} found {2}x{3}", 
							width, height, _atlas.width, _atlas.height
						));
			int entryCount = data.ReadInt32();
			_entries = new Entry[entryCount];
			for (int index = 0; index < entryCount; index++)
			{
				int x = data.ReadInt32();
				int y = data.ReadInt32();
				int w = data.ReadInt32();
				int h = data.ReadInt32();
				_entries[index].sourceRect = new Rect(x, y, w, h);
			}
			for (int index = 0; index < entryCount; index++)
			{
				string name = "";
				// Characters are read one by one with the reader's encoding until a zero
				// character.
				for (char c = data.ReadChar(); c != 0; c = data.ReadChar())
					name += c;
				_entries[index].name = name;
			}
			for (int index = 0; index < entryCount; index++)
			{
				_entries[index].trimmedLeft = data.ReadInt32();
				_entries[index].trimmedTop = data.ReadInt32();
				_entries[index].trimmedRight = data.ReadInt32();
				_entries[index].trimmedBottom = data.ReadInt32();
			}
		}

		/// <summary>
		/// The new texture copies the atlas format, mipmap use, wrap, filter and anisotropy
		/// settings.
		/// </summary>
		public Texture2D GetBaseImage(int width, int height)
		{
			Texture2D img = new Texture2D(width, height, _atlas.format, _atlas.mipmapCount > 1);
			img.wrapMode = _atlas.wrapMode;
			img.filterMode = _atlas.filterMode;
			img.anisoLevel = _atlas.anisoLevel;
			return img;
		}

		protected Color[] getData(Entry entry)
		{
			if (entry.data == null)
			{
				// With an atlas height of 512 and a rect at y 10 with height 20, yMax is 30 and
				// the bottom-up row is 482.
				int y = _atlas.height - (int)entry.sourceRect.yMax;
				entry.data = _atlas.GetPixels((int)entry.sourceRect.x, y, (int)entry.sourceRect.width, (int)entry.sourceRect.height);
			}
			return entry.data;
		}

		protected Texture2D unpackTexture(Entry entry)
		{
			// Restores the untrimmed size: a height-20 rect with top trim 3 and bottom trim 5
			// gives 28.
			int width = (int)(entry.sourceRect.width + entry.trimmedLeft + entry.trimmedRight);
			int height = (int)(entry.sourceRect.height + entry.trimmedTop + entry.trimmedBottom);
			Debug.Log("Unpacking Texture: " + entry.name + " w:" + width + " h:" + height);
			Texture2D img = GetBaseImage(width, height);
			// For that example y = 28 - (20 + 3) = 5, the bottom trim, because rows count from the
			// bottom.
			int y = height - (int)(entry.sourceRect.height + entry.trimmedTop);
			img.SetPixels(entry.trimmedLeft, y, (int)entry.sourceRect.width, (int)entry.sourceRect.height, getData(entry));
			img.Apply(false);
			return img;
		}

		public Texture Atlas { get { return _atlas; } }
	}
}
