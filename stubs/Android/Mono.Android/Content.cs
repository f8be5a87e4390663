// Stand-in for Mono.Android's Android.Net.Uri, Android.Database, Android.Provider (the contacts provider and
// MediaStore over the device's data) and Android.Graphics.Bitmap/BitmapFactory (PNG pictures are decoded).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Net
{
    /// <summary>
    /// Wraps a URI as its plain text, serves provider rows through a cursor that starts before the
    /// first row, and decodes PNG streams into ARGB bitmaps. MediaStore.GetBitmap opens the URI
    /// through the ContentResolver and passes the stream to BitmapFactory.DecodeStream.
    /// </summary>
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }

        bool MoveToFirst();

        bool MoveToNext();

        string GetString(int columnIndex);

        void Close();
    }

    /// <summary>A cursor over rows a provider selected, positioned before the first row.</summary>
    internal sealed class RowCursor : Java.Lang.Object, ICursor
    {
        private readonly List<string[]> _rows;
        private int _position = -1;

        public RowCursor(List<string[]> rows)
        {
            _rows = rows;
        }

        public int Count => _rows.Count;

        public bool MoveToFirst() => Move(0);

        public bool MoveToNext() => Move(_position + 1);

        public string GetString(int columnIndex) => _rows[_position][columnIndex];

        /// <summary>
        /// Close does nothing here, so the rows can still be read after it, where a closed Android
        /// cursor can no longer be read.
        /// </summary>
        public void Close()
        {
        }

        private bool Move(int position)
        {
            _position = Math.Min(position, _rows.Count);
            return _position < _rows.Count;
        }
    }
}

namespace Android.Provider
{
    public static class ContactsContract
    {
        public static class Contacts
        {
            public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://com.android.contacts/contacts");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
            }
        }

        public static class ContactsColumns
        {
            public const string ContactLastUpdatedTimestamp = "contact_last_updated_timestamp";
            public const string PhotoUri = "photo_uri";
        }

        public static class CommonDataKinds
        {
            public static class Phone
            {
                public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://com.android.contacts/data/phones");

                public static class InterfaceConsts
                {
                    public const string ContactId = "contact_id";
                    public const string DisplayName = "display_name";
                    public const string Number = "data1";
                }
            }
        }
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");

                public static Android.Graphics.Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url)
                {
                    using (var stream = cr.OpenInputStream(url))
                    {
                        return Android.Graphics.BitmapFactory.DecodeStream(stream);
                    }
                }
            }
        }
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>ARGB pixels, row by row.</summary>
        internal int[] Pixels { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes a PNG picture (8-bit grey, grey+alpha, RGB or RGBA, not interlaced); null if it can't.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var reader = new BinaryReader(stream);
            // Only PNG is read here, and any other picture, such as a JPEG, gives null, where
            // Android's BitmapFactory decodes JPEG, WebP and more.
            if (!reader.ReadBytes(8).SequenceEqual(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }))
                return null;
            int width = 0, height = 0, colorType = 0, depth = 0, interlace = 0;
            var data = new MemoryStream();
            while (true)
            {
                var lengthBytes = reader.ReadBytes(4);
                if (lengthBytes.Length < 4)
                    break;
                var length = ReadInt(lengthBytes, 0);
                var type = new string(reader.ReadChars(4));
                var chunk = reader.ReadBytes(length);
                reader.ReadBytes(4);
                if (type == "IHDR")
                {
                    width = ReadInt(chunk, 0);
                    height = ReadInt(chunk, 4);
                    depth = chunk[8];
                    colorType = chunk[9];
                    interlace = chunk[12];
                }
                else if (type == "IDAT")
                    data.Write(chunk, 0, chunk.Length);
                else if (type == "IEND")
                    break;
            }
            var channels = colorType switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
            // Interlaced, 16-bit and palette PNGs give null here, though Android decodes them.
            if (depth != 8 || channels == 0 || interlace != 0)
                return null;

            data.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionMode.Decompress))
                z.CopyTo(raw);
            var bytes = raw.ToArray();
            var stride = width * channels;
            var prev = new byte[stride];
            var pixels = new int[width * height];
            for (var y = 0; y < height; y++)
            {
                var filter = bytes[y * (stride + 1)];
                var line = new byte[stride];
                Array.Copy(bytes, y * (stride + 1) + 1, line, 0, stride);
                for (var i = 0; i < stride; i++)
                {
                    int a = i >= channels ? line[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    line[i] += (byte)(filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 });
                }
                for (var x = 0; x < width; x++)
                {
                    var p = x * channels;
                    int r = line[p], g = channels >= 3 ? line[p + 1] : r, bl = channels >= 3 ? line[p + 2] : r;
                    int al = channels == 2 ? line[p + 1] : channels == 4 ? line[p + 3] : 255;
                    pixels[y * width + x] = al << 24 | r << 16 | g << 8 | bl;
                }
                prev = line;
            }
            return new Bitmap(width, height, pixels);
        }

        private static int ReadInt(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
