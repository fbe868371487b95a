/*
 * Finds which local version files apply to the live or test client, then asks the patch server
 * which newer patch parts exist for them. FindSWTORVersions fills SwtorAssets from the Assets
 * folder's *_version.txt files and the client's version.txt. FindNewVersions asks each asset for
 * its current version and URL prefix, sends HEAD requests for numbered parts, and records on the
 * asset each part that answers OK. FindNewVersions calls FindSWTORVersions itself when the list is
 * empty, so a caller needs only the constructor and FindNewVersions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;

namespace SWTOR_Predownloader
{
    /// <summary>
    /// One downloadable piece of the upgrade from FromVersion to ToVersion; Size is the
    /// Content-Length reported by the HEAD probe.
    /// </summary>
    public struct DownloadPart
    {
        public string URL;
        public int FromVersion;
        public int ToVersion;
        public long Size;
    }

    public class DownloadManager
    {
        /// <summary>
        /// Selects test-server version files instead of live ones; it is set once in the
        /// constructor.
        /// </summary>
        public bool DownloadPTS;
        public string SwtorPath;
        public List<SwtorAsset> SwtorAssets = new List<SwtorAsset>();

        /// <summary>
        /// A trailing backslash is added so that later concatenations such as SwtorPath + "Assets\"
        /// form valid paths.
        /// </summary>
        public DownloadManager(bool usePTS, string path)
        {
            if (path.EndsWith("\\") == false)
            {
                path = path + "\\";
            }
            DownloadPTS = usePTS;
            SwtorPath = path;
        }

        public List<SwtorAsset> FindSWTORVersions()
        {
            string[] filePaths = Directory.GetFiles(SwtorPath + "Assets\\", "*_version.txt");
            // With no version files at all, an empty list is returned and SwtorAssets is left as
            // it was.
            if (filePaths.Length == 0)
            {
                return new List<SwtorAsset>();
            }

            List<string> versionFilePaths = new List<string>();
            foreach(string versionFilePath in filePaths)
            {
                string fileName = Path.GetFileName(versionFilePath);
                // Files with _test_ in the name belong to the test server, so they are kept only
                // in PTS mode; all other files are kept only in live mode.
                if (fileName.Contains("_test_"))
                {
                    if (DownloadPTS == true)
                    {
                        versionFilePaths.Add(versionFilePath);
                    }
                }
                else if(DownloadPTS == false)
                {
                    versionFilePaths.Add(versionFilePath);
                }
            }
            
            string clientPath;
            if(DownloadPTS)
            {
                clientPath = SwtorPath + "publictest\\";
            }
            else
            {
                clientPath = SwtorPath + "swtor\\";
            }

            // The client version file is added only when the client folder exists; the File.Exists
            // check below still drops it if version.txt itself is missing.
            if(Directory.Exists(clientPath))
            {
                clientPath = clientPath + "retailclient\\version.txt";
                versionFilePaths.Add(clientPath);
            }

            // A fresh list replaces any earlier result, so repeated calls don't add the same
            // assets twice.
            if (SwtorAssets == null || SwtorAssets.Count > 0)
            {
                SwtorAssets = new List<SwtorAsset>();
            }

            foreach (string path in versionFilePaths)
            {
                if (File.Exists(path))
                {
                    SwtorAsset asset = new SwtorAsset(path, DownloadPTS);
                    SwtorAssets.Add(asset);
                }
            }
            return SwtorAssets;
        }

        public int FindNewVersions()
        {
            if(SwtorAssets == null || SwtorAssets.Count == 0)
            {
                FindSWTORVersions();
            }

            // Counts parts found across all assets; zero tells the caller there is nothing new.
            int numAvailableFiles = 0;
            foreach (SwtorAsset asset in SwtorAssets)
            {
                bool done = false;
                int currentVersion = asset.GetVersion();
                // The outer loop walks successive steps (v to v+1, then v+1 to v+2), and the inner
                // loop walks the numbered parts of one step. A step whose first part is missing
                // ends the asset. For example, at version 5 with parts z01 and z02 of 5to6
                // present, z03 ends that step, and a missing z01 for 6to7 ends the search.
                while(done == false)
                {
                    bool nextVersionNotFound = false;
                    int part = 1;
                    while (nextVersionNotFound == false)
                    {
                        string partIndex;
                        // Part numbers are two digits after z: part 1 gives z01 and part 12 gives
                        // z12.
                        if (part >= 10)
                        {
                            partIndex = "z" + part;
                        }
                        else
                        {
                            partIndex = "z0" + part;
                        }
                        string url = asset.GetNextVersionDownloadURL(currentVersion, currentVersion + 1) + partIndex;
                        var request = WebRequest.Create(url);
                        // HEAD fetches only headers, so the part's size is learned without
                        // downloading it.
                        request.Method = "HEAD";
                        try
                        {
                            using (WebResponse response = request.GetResponse())
                            {
                                HttpWebResponse httpResponse = (HttpWebResponse)response;
                                if (httpResponse.StatusCode == HttpStatusCode.OK)
                                {
                                    asset.AddDownloadPart(currentVersion, currentVersion + 1, httpResponse.ContentLength, url);
                                    numAvailableFiles++;
                                    part++;
                                }
                                else
                                {
                                    nextVersionNotFound = true;
                                    if (part == 1)
                                    {
                                        done = true;
                                    }
                                }
                            }
                        }
                        catch (WebException error) when (error.Status == WebExceptionStatus.ProtocolError)
                        {
                            // A protocol error such as 404 counts like a non-OK status; other
                            // WebException kinds are not caught and leave the method.
                            nextVersionNotFound = true;
                            if(part == 1)
                            {
                                done = true;
                            }
                        }
                    }
                    currentVersion++;
                }
            }
            
            return numAvailableFiles;
        }
    }
}
