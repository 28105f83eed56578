/*
 * JSON shape of BackUpFile.json: each watched folder, its comma-separated extension list, a
 * revision count and the files tracked under it, each with a transfer flag and dates.
 */
using System;
using System.Collections.Generic;

namespace BackUp.App.Library.Domain
{
    public class BackUpFile
    {
        public string FolderPath { get; set; }
        public string Extension { get; set; }
        public int RevisionCount { get; set; }
        /// <summary>
        /// May be null in the file; AddFile creates the list on first use.
        /// </summary>
        public IList<Files> Files { get; set; }
    }

    public class Files
    {
        public string FilePath { get; set; }
        public bool Transfer { get; set; }
        public DateTime DateModified { get; set; }
        public DateTime? TransferDate { get; set; }
    }
}
