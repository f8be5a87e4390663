/*
 * Wraps file bytes with names derived from a path: the bare file name after the last slash, a
 * display name without the extension, and a MIME type chosen from that extension.
 */
using ObvaTo.VelneLin.Services;
using System;

namespace ObvaTo.VelneLin.Data
{
    public class FileData
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public byte[] Content { get; set; }

        public FileData(string fileName, byte[] content)
        {
            // For 'docs/scan.jpg' this gives FileName 'scan.jpg', Name 'scan' and MimeType
            // 'image/jpeg'; only '/' is treated as a separator.
            var parts = fileName.Split('/');
            FileName = parts[parts.Length - 1];
            var parts2 = FileName.Split('.');
            var ext = parts2[parts2.Length - 1];
            Name = FileName.Replace($".{ext}", "");
            MimeType = GetMimeType(FileName);
            Content = content;
        }

        /// <summary>
        /// Only the text after the last dot counts and matching is case-sensitive, so 'photo.PNG'
        /// gives 'application/unknown'.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            var parts = fileName.Split('.');
            var fileExt = parts[parts.Length - 1];
            string rval = "";
            switch (fileExt)
            {
                case "png": rval = "image/png"; break;
                case "jpeg": rval = "image/jpeg"; break;
                case "jpg": rval = "image/jpeg"; break;
                case "gif": rval = "image/gif"; break;
                default: rval = "application/unknown"; break;
            }
            return rval;
        }
    }
}
