/*
 * Stored file attached to a location through LocationId, with a GUID set on creation, a name, a
 * path and thumbnail bytes; changes to the path and thumbnail notify bindings.
 */
using SQLite;
using System;

namespace Ralvitra.Model.Location
{
    public class RalvitraLocationFile : Prism.Mvvm.BindableBase
    {
        [PrimaryKey, AutoIncrement]
        public int RalvitraLocationFileId { get; set; }

        public string Guid { get; set; } = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Indexed for lookups of a location's files.
        /// </summary>
        [Indexed]
        public int LocationId { get; set; }
        public string Name { get; set; }

        string path;
        public string Path
        {
            get { return path; }
            set { SetProperty(ref path, value); }
        }

        byte[] thumbnailImage;
        public byte[] ThumbnailImage
        {
            get { return thumbnailImage; }
            set { SetProperty(ref thumbnailImage, value); }
        }
    }
}
