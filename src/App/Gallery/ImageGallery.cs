/*
 * Keeps a list of named images held as Base64 text and returns them as Image objects by name. The
 * constructor seeds twelve entries whose names and data come from resource text. AddImageFile
 * appends an entry read from disk, and SetEntries swaps in a caller's list, which GetEntries hands
 * back as the same instance. FindImageByKey turns an enum value into a name for FindImageByName.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ad;
using App.Images;

namespace App.Gallery
{

	public class ImageGallery
	{
		private List<ImageEntry> _namedImageStore;

		public List<ImageEntry> GetEntries()
		{
			return _namedImageStore;
		}

		public void SetEntries(List<ImageEntry> entries)
		{
			_namedImageStore = entries;
		}

		public Image FindImageByName(string name)
		{
			// The do/while(false) lets each guard break to one return, so a null or empty list, or
			// no match, yields null.
			Image varReturn = null;
			ImageEntry varItem = null;
			do
			{
				if (_namedImageStore == null) break;
				if (_namedImageStore.Count <= 0) break;
				// Find stops at the first entry whose name is exactly equal, so with duplicate
				// names the earliest added wins.
				varItem = _namedImageStore.Find(x => x.Name == name);
				if (varItem == null) break;
				varReturn = varItem.Image;
			} while (false);
			return varReturn;
		}

		public Image FindImageByKey(DialogKind key)
		{
			return FindImageByName(key.ToString());
		}

		public bool AddImageFile(string Name, string ImageFile)
		{
			bool varReturn = false;

			do
			{
				varReturn = false;
				if (string.IsNullOrEmpty(ImageFile)) break;
				if (!File.Exists(ImageFile)) break;
				var imgBytes = File.ReadAllBytes(ImageFile);
				if (imgBytes == null) break;

				// Recreates the list if SetEntries(null) left it null.
				if (_namedImageStore == null) _namedImageStore = new List<ImageEntry>();
				var value = Convert.ToBase64String(imgBytes);

				_namedImageStore.Add(new ImageEntry(Name, value));

				varReturn = true;
			} while (false);
			return varReturn;
		}


		public ImageGallery()
		{
			_namedImageStore = new List<ImageEntry>
			{
				new ImageEntry(GetResourceText(9716), GetResourceText(9728)),
				new ImageEntry(GetResourceText(19612), GetResourceText(19630)),
				new ImageEntry(GetResourceText(25642), GetResourceText(25660)),
				new ImageEntry(GetResourceText(28904), GetResourceText(28918)),
				new ImageEntry(GetResourceText(31114), GetResourceText(31134)),
				new ImageEntry(GetResourceText(41138), GetResourceText(41150)),
				new ImageEntry(GetResourceText(53090), GetResourceText(53102)),
				new ImageEntry(GetResourceText(64930), GetResourceText(64952)),
				new ImageEntry(GetResourceText(72180), GetResourceText(72196)),
				new ImageEntry(GetResourceText(7866), GetResourceText(84368)),
				new ImageEntry(GetResourceText(94348), GetResourceText(94360)),
				new ImageEntry(GetResourceText(104212), GetResourceText(104224))
			};
		}

		private static string GetResourceText(int id)
		{
			return (string)Resources2.ResourceStrings.agwv(id);
		}
	}
}
