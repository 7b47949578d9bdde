/*
 * Splits a file of 16-bit samples into separate planes and writes each plane as its own file of
 * raw little-endian sample bytes. ExportImageFiles skips a byte offset and treats the rest as rows
 * in which two or three planes sit side by side, the plane count coming from request.Orientation.
 * It returns the written paths, or null on an unknown count or on any exception. ConvertSamples
 * keeps the top-left and bottom-right blocks of a two-block-wide layout. Both read from
 * request.Make but name their outputs from State.Make.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using AForge.Imaging;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
	public partial class FilterPanel : DockContent
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string[] ExportImageFiles(FilterPanel.DecodeRequest request)
		{
			// Stays null for any Orientation other than 2 or 3, and whenever the catch block runs.
			string[] result;
			try
			{
				using (FileStream fileStream = new FileStream(request.Make, FileMode.Open, FileAccess.Read))
				{
					// CropX is a byte offset that is skipped before reading. Whatever remains of
					// the file is read into this buffer.
					byte[] rawBytes = new byte[Math.Max(0, (int)fileStream.Length - request.CropX)];
					fileStream.Position = Math.Max(0, request.CropX);
					fileStream.Read(rawBytes, 0, rawBytes.Length);
					short[] samples = new short[rawBytes.Length / 2];
					// BlockCopy copies bytes in the machine's byte order. An odd trailing byte is
					// dropped, because samples.Length * 2 rounds down to an even count.
					Buffer.BlockCopy(rawBytes, 0, samples, 0, samples.Length * 2);
					if (request.Orientation == 2)
					{
						short[] firstPlane = new short[request.RawHeight * request.TopMargin];
						short[] secondPlane = new short[request.RawHeight * request.TopMargin];
						// Each source row holds Orientation planes laid side by side, each
						// RawHeight samples wide. RawHeight therefore acts as the plane width and
						// TopMargin as the row count.
						int rowStride = request.RawHeight * request.Orientation;
						// IsoSpeed selects which plane slot within a row is copied. For example,
						// with RawHeight 4 the row stride is 8; with IsoSpeed 0, row 1 column 2
						// reads index 0 + 8 + 2 = 10.
						int offset = request.IsoSpeed * request.RawHeight;
						for (int row = 0; row < request.TopMargin; row++)
						{
							for (int col = 0; col < request.RawHeight; col++)
							{
								int index = offset + row * rowStride + col;
								firstPlane[row * request.RawHeight + col] = samples[index];
							}
						}
						// FocalLength selects the second plane's slot. With FocalLength 1, the
						// same row 1 column 2 reads 4 + 8 + 2 = 14.
						offset = request.FocalLength * request.RawHeight;
						for (int row = 0; row < request.TopMargin; row++)
						{
							for (int col = 0; col < request.RawHeight; col++)
							{
								int index = offset + row * rowStride + col;
								secondPlane[row * request.RawHeight + col] = samples[index];
							}
						}
						byte[] firstBytes = new byte[request.RawHeight * request.TopMargin * 2];
						byte[] secondBytes = new byte[request.RawHeight * request.TopMargin * 2];
						for (int k = 0; k < request.RawHeight * request.TopMargin; k++)
						{
							// Each sample is reinterpreted as unsigned and written low byte first.
							// The output is therefore little-endian no matter what byte order the
							// BlockCopy above used.
							firstBytes[k * 2] = (byte)((ushort)firstPlane[k] & 255);
							firstBytes[k * 2 + 1] = (byte)(((ushort)firstPlane[k] >> 8) & 255);
							secondBytes[k * 2] = (byte)((ushort)secondPlane[k] & 255);
							secondBytes[k * 2 + 1] = (byte)(((ushort)secondPlane[k] >> 8) & 255);
						}
						// Both names come from State.Make's directory and base name plus a tag.
						// They may not match the file that was just read from request.Make.
						string firstPath = (string)this.BuildExportPath(this.GetDirectoryName(this.State.Make), "Flip_X_Portrait", this.GetFileNameWithoutExtension(this.State.Make), ".pgm");
						string secondPath = (string)this.BuildExportPath(this.GetDirectoryName(this.State.Make), "Flip_Y_Portrait", this.GetFileNameWithoutExtension(this.State.Make), ".pgm");
						// FileMode.Create overwrites an existing file of the same name.
						// ConvertSamples writes to these same two tagged names.
						using (FileStream output = new FileStream(firstPath, FileMode.Create, FileAccess.Write))
						{
							output.Write(firstBytes, 0, firstBytes.Length);
						}
						using (FileStream output = new FileStream(secondPath, FileMode.Create, FileAccess.Write))
						{
							output.Write(secondBytes, 0, secondBytes.Length);
						}
						// The order of the returned paths follows the plane order.
						result = new string[]
						{
							firstPath,
							secondPath
						};
					}
					else if (request.Orientation == 3)
					{
						short[] firstPlane = new short[request.RawHeight * request.TopMargin];
						short[] secondPlane = new short[request.RawHeight * request.TopMargin];
						short[] thirdPlane = new short[request.RawHeight * request.TopMargin];
						// With three planes the row stride is 3 * RawHeight. IsoSpeed, FocalLength
						// and ApertureCode each select one slot.
						int rowStride = request.RawHeight * request.Orientation;
						int offset = request.IsoSpeed * request.RawHeight;
						for (int row = 0; row < request.TopMargin; row++)
						{
							for (int col = 0; col < request.RawHeight; col++)
							{
								// Like the other planes, the first plane starts at its run offset
								// within each row.
								int index = offset + row * rowStride + col;
								firstPlane[row * request.RawHeight + col] = samples[index];
							}
						}
						offset = request.FocalLength * request.RawHeight;
						for (int row = 0; row < request.TopMargin; row++)
						{
							for (int col = 0; col < request.RawHeight; col++)
							{
								int index = offset + row * rowStride + col;
								secondPlane[row * request.RawHeight + col] = samples[index];
							}
						}
						offset = request.ApertureCode * request.RawHeight;
						for (int row = 0; row < request.TopMargin; row++)
						{
							for (int col = 0; col < request.RawHeight; col++)
							{
								int index = offset + row * rowStride + col;
								thirdPlane[row * request.RawHeight + col] = samples[index];
							}
						}
						byte[] firstBytes = new byte[request.RawHeight * request.TopMargin * 2];
						byte[] thirdBytes = new byte[request.RawHeight * request.TopMargin * 2];
						byte[] secondBytes = new byte[request.RawHeight * request.TopMargin * 2];
						for (int k = 0; k < request.RawHeight * request.TopMargin; k++)
						{
							firstBytes[k * 2] = (byte)((ushort)firstPlane[k] & 255);
							firstBytes[k * 2 + 1] = (byte)(((ushort)firstPlane[k] >> 8) & 255);
							thirdBytes[k * 2] = (byte)((ushort)thirdPlane[k] & 255);
							thirdBytes[k * 2 + 1] = (byte)(((ushort)thirdPlane[k] >> 8) & 255);
							secondBytes[k * 2] = (byte)((ushort)secondPlane[k] & 255);
							secondBytes[k * 2 + 1] = (byte)(((ushort)secondPlane[k] >> 8) & 255);
						}
						// The tags are assigned so that the third plane gets the Texture name and
						// the second plane gets the Colour name.
						string firstPath = (string)this.BuildExportPath(this.GetDirectoryName(this.State.Make), "Contrast_Portrait", this.GetFileNameWithoutExtension(this.State.Make), ".pgm");
						string thirdPath = (string)this.BuildExportPath(this.GetDirectoryName(this.State.Make), "Texture_Portrait", this.GetFileNameWithoutExtension(this.State.Make), ".pgm");
						string secondPath = (string)this.BuildExportPath(this.GetDirectoryName(this.State.Make), "Colour_Portrait", this.GetFileNameWithoutExtension(this.State.Make), ".pgm");
						using (FileStream output = new FileStream(firstPath, FileMode.Create, FileAccess.Write))
						{
							output.Write(firstBytes, 0, firstBytes.Length);
						}
						using (FileStream output = new FileStream(thirdPath, FileMode.Create, FileAccess.Write))
						{
							output.Write(thirdBytes, 0, thirdBytes.Length);
						}
						using (FileStream output = new FileStream(secondPath, FileMode.Create, FileAccess.Write))
						{
							output.Write(secondBytes, 0, secondBytes.Length);
						}
						// Paths are returned in plane order: first, second, third. This differs
						// from the order in which the files were written.
						result = new string[]
						{
							firstPath,
							secondPath,
							thirdPath
						};
					}
					else
					{
						result = null;
					}
				}
			}
			catch (Exception ex)
			{
				// The error is reported to the user rather than thrown, so callers see only the
				// null result.
				this.ShowErrorMessage(this.GetExceptionText(ex));
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Unlike ExportImageFiles, this method has no catch, so I/O errors reach the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ConvertSamples(FilterPanel.DecodeRequest request, int blockWidth, int blockHeight)
		{
			byte[] rawBytes = (byte[])this.ReadAllBytes(request.Make);
			short[] samples = new short[rawBytes.Length / 2];
			Buffer.BlockCopy(rawBytes, 0, samples, 0, samples.Length * 2);
			// Each row is two blocks wide. Rows are counted by whole rows only, so trailing
			// samples that don't fill a row are ignored.
			int rowLength = 2 * blockWidth;
			int rowCount = samples.Length / rowLength;
			// For example, with blockWidth 3, blockHeight 2 and 24 samples: rowLength is 6,
			// rowCount is 4 and lastRowsStart is 2. Rows 0 and 1, columns 0 to 2, fill leftBlock.
			// Rows 2 and 3, columns 3 to 5, fill rightBlock.
			int lastRowsStart = rowCount - blockHeight;
			short[] leftBlock = new short[blockHeight * blockWidth];
			short[] rightBlock = new short[blockHeight * blockWidth];
			for (int row = 0; row < rowCount; row++)
			{
				for (int col = 0; col < rowLength; col++)
				{
					// The left half contributes only its first blockHeight rows. The right half
					// contributes only the last blockHeight rows.
					if (col < blockWidth)
					{
						if (row < blockHeight)
						{
							leftBlock[row * blockWidth + col] = samples[row * rowLength + col];
						}
					}
					else if (row >= lastRowsStart)
					{
						// Subtracting lastRowsStart and blockWidth moves the bottom-right corner
						// to the origin of rightBlock.
						rightBlock[(row - lastRowsStart) * blockWidth + col - blockWidth] = samples[row * rowLength + col];
					}
				}
			}
			byte[] leftBytes = new byte[blockWidth * blockHeight * 2];
			byte[] rightBytes = new byte[blockWidth * blockHeight * 2];
			for (int k = 0; k < blockHeight * blockWidth; k++)
			{
				leftBytes[k * 2] = (byte)((ushort)leftBlock[k] & 255);
				leftBytes[k * 2 + 1] = (byte)(((ushort)leftBlock[k] >> 8) & 255);
				rightBytes[k * 2] = (byte)((ushort)rightBlock[k] & 255);
				rightBytes[k * 2 + 1] = (byte)(((ushort)rightBlock[k] >> 8) & 255);
			}
			string leftPath = (string)this.BuildExportPath(this.GetDirectoryName(this.State.Make), "Flip_X_Portrait", this.GetFileNameWithoutExtension(this.State.Make), ".pgm");
			string rightPath = (string)this.BuildExportPath(this.GetDirectoryName(this.State.Make), "Flip_Y_Portrait", this.GetFileNameWithoutExtension(this.State.Make), ".pgm");
			// The two files are written in sequence, so a failure on the second one leaves the
			// first already on disk.
			this.WriteAllBytes(leftPath, leftBytes);
			this.WriteAllBytes(rightPath, rightBytes);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RunExport(FilterPanel.DecodeRequest request)
		{
			// All of the export work is done in RunOwnPipeline, which receives the request
			// unchanged.
			this.RunOwnPipeline(request);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsWithinBounds(int value, int scale, int bitDepth)
		{
			bool result;
			// The limit is scale times 2^(bitDepth - 8). For example, scale 255 with bitDepth 10
			// gives 1020, and bitDepth 8 gives scale itself. The check is strict, so a value equal
			// to the limit returns false.
			if (value < scale * Math.Pow(2.0, (double)(bitDepth - 8)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
