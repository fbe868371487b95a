/*
 * Stands for one version file. It derives a name for the file, reads the current version on first
 * request, builds the patch URL prefix for a given step and collects the parts DownloadManager
 * finds. The client's version.txt is named by live or test mode and uses its own URL template;
 * every other file is named by its file name minus _version.txt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SWTOR_Predownloader
{
    public class SwtorAsset
    {
        protected string _Path;
        protected bool _IsPTS;
        protected bool _IsClient;
        protected int _Version;
        

        public string Name;
        public List<DownloadPart> AvailableDownloads;

        public SwtorAsset(string path, bool usePTS)
        {
            _Path = path;
            _IsPTS = usePTS;
            Name = Path.GetFileName(path);
            if (Name.ToLower() == "version.txt")
            {
                _IsClient = true;
                if(usePTS == false)
                {
                    Name = "retailclient_swtor";
                }
                else
                {
                    Name = "retailclient_publictest";
                }
            }
            else
            {
                _IsClient = false;
                // For example, assets_a_version.txt becomes assets_a, which also fills the generic
                // URL template and the download folder name.
                Name = Name.Replace("_version.txt", string.Empty);
            }
            
            // -1 marks the version as not yet read; GetVersion caches it on first use.
            _Version = -1;
            AvailableDownloads = new List<DownloadPart>();
        }

        public int GetVersion()
        {
            if(_Version != -1)
            {
                return _Version;
            }

            // The text is split on spaces, and the part of the third token before any comma is
            // parsed, so content "a b 123,x" gives 123. Fewer than three tokens throws, and a
            // non-numeric token makes int.Parse throw.
            string[] strings = File.ReadAllText(_Path).Split(' ');
            if(strings.Length < 3)
            {
                throw new Exception("Version file isn't in expected format.");
            }

            // :( ugly. ugh.
            _Version = int.Parse(strings[2].Split(',').First());
            return _Version;
        }

        /// <summary>
        /// Returns a prefix ending in a dot, to which the caller appends a part suffix such as z01.
        /// Placeholders 0 and 1 are the versions; 2 is Name and is used only by the non-client
        /// template.
        /// </summary>
        public string GetNextVersionDownloadURL(int fromVersion, int toVersion)
        {
            string url;
            if (_IsClient)
            {
                if(_IsPTS)
                {
                    url = "http://cdn-patch.swtor.com/patch/publictest/retailclient_publictest/retailclient_publictest_{0}to{1}/retailclient_publictest_{0}to{1}.";
                }
                else
                {
                    url = "http://cdn-patch.swtor.com/patch/swtor/retailclient_swtor/retailclient_swtor_{0}to{1}/retailclient_swtor_{0}to{1}.";
                }
            }
            else
            {
                url = "http://cdn-patch.swtor.com/patch/{2}/{2}_{0}to{1}/{2}_{0}to{1}.";
            }
            return string.Format(url, fromVersion, toVersion, Name);
        }

        public void AddDownloadPart(int fromVersion, int toVersion, long size, string url)
        {
            DownloadPart downloadPart;
            downloadPart.FromVersion = fromVersion;
            downloadPart.ToVersion = toVersion;
            downloadPart.Size = size;
            downloadPart.URL = url;

            AvailableDownloads.Add(downloadPart);
        }
    }
}
