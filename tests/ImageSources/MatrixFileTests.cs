using System;
using System.IO;
using MatrixIO;
using Xunit;

namespace Tests.ImageSources
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temp folder, deleted
    /// recursively in Dispose.
    /// </summary>
    public class MatrixFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p4-matrix-" + Guid.NewGuid().ToString("N"));

        public MatrixFileTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        [Fact]
        public void TextMatrixLoadsIntoTheArray()
        {
            string path = Path.Combine(folder, "m.txt");
            // The first line gives the row count and then the column count. Negative values must
            // parse.
            File.WriteAllText(path, "2 3\n1 2 3\n-4 5 60\n");
            int[,] matrix = (int[,])MatrixFile.LoadMatrix(path, typeof(int));
            Assert.Equal(new[,] { { 1, 2, 3 }, { -4, 5, 60 } }, matrix);
        }

        [Fact]
        public void ShortRowOrSavedFileWithHiddenHeaderFails()
        {
            string shortRow = Path.Combine(folder, "short.txt");
            // The header promises two columns but the second row holds one value, and loading
            // throws.
            File.WriteAllText(shortRow, "2 2\n1 2\n3\n");
            Assert.Throws<ApplicationException>(() => MatrixFile.LoadMatrix(shortRow, typeof(int)));

            // The header format and the separator are hidden strings, so a saved matrix carries
            // their placeholders and does not load back.
            string saved = Path.Combine(folder, "saved.txt");
            MatrixFile.SaveMatrix(saved, new[,] { { 1, 2 }, { 3, 4 } });
            Assert.Throws<ApplicationException>(() => MatrixFile.LoadMatrix(saved, typeof(int)));
        }
    }
}
