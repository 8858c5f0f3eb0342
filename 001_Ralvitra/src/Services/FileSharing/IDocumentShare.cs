/*
 * Contract for showing files to the user and exporting them in an archive, given either as a flat
 * list of paths or as named folders of paths, with optional file name overrides.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralvitra.Services.FileSharing
{
    public interface IDocumentShare
    {
        void ShowDocumentFile(string filePath, string mimeType);
        void ShowDocumentFiles(List<string> filePaths, string mimeType);
        Task<bool> ExportFilesAsArchive(List<string> filePaths, string archiveName, List<Tuple<string, string>> fileNameOverrides = null);
        Task<bool> ExportFilesAsArchive(string archiveName, List<Tuple<string, List<string>>> folders, List<Tuple<string, string>> fileNameOverrides = null);

    }
}
