/*
 * Pairs a name with image data kept as Base64 text and decodes it only when Image is read. Each
 * read builds a new Image, and null or empty data gives null.
 */
using System;
using System.Drawing;
using System.IO;

namespace App.Images
{

	public class ImageEntry
	{
		string _name;
		string _imageData;

		#region "Constructors"

		public ImageEntry(string name, string imageData) : this()
		{
			Name = name;
			SetImageData(imageData);
		}

		public ImageEntry()
		{
		}

		#endregion

		#region "Object properties"

		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		public string GetImageData()
		{
			return _imageData;
		}

		public void SetImageData(string imageData)
		{
			_imageData = imageData;
		}

		public Image Image
		{
			get
			{
				if (string.IsNullOrEmpty(GetImageData()))
					return null;
				// Convert.FromBase64String throws FormatException on text that is not valid
				// Base64.
				return Image.FromStream(new MemoryStream(Convert.FromBase64String(GetImageData())));
			}
		}
		#endregion
	}

}
