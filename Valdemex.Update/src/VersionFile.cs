using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Web.Script.Serialization;

using Valdemex.Grog.Update;

namespace Valdemex.Update
{
    /// <summary>
    /// Holds the patch list read from a package description and answers which patch an installed
    /// version should apply next.
    /// </summary>
    public class VersionFile
    {
        public enum Result
        {
            New,
            Same,
            Error
        }

        /// <summary>
        /// Starts with no version list, so a VersionFile built directly rather than loaded makes
        /// GetNewVersion return Error.
        /// </summary>
        private List<VersionInfo> versions;

        public static void Download(string url, string savePath)
        {
            using (WebClient webClient = new WebClient())
            {
                // With the proxy set to null the request goes straight to the server instead of
                // through the system proxy.
                webClient.Proxy = null;
                webClient.DownloadFile(url, savePath);
            }
        }

        /// <summary>
        /// Only the first package in the JSON array is read; an empty array makes packages[0]
        /// throw. Patch order is kept, which matters because GetMajorVersion picks the first "diff"
        /// entry.
        /// </summary>
        public static VersionFile LoadFromPackageFile(string filePath)
        {
            TextReader reader = new StreamReader(filePath);
            string jsonStr = reader.ReadToEnd();
            reader.Close();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Package> packages = serializer.Deserialize<List<Package>>(jsonStr);
            List<Patch> patches = packages[0].Patches;
            string packageName = packages[0].PackageName;

            VersionFile versionFile = new VersionFile();
            // The capacity is preset to the patch count, since exactly one entry is added per
            // patch.
            versionFile.versions = new List< VersionInfo >( patches.Count );
            foreach (Patch patch in patches)
            {
                VersionInfo info = new VersionInfo();
                info.version = patch.Revision;
                // GetMajorVersion compares this text with "diff", so it must match the PatchType
                // text exactly.
                info.type = patch.PatchType.ToString();
                info.http = patch.Http;
                info.torrent = patch.Torrent;
                info.checksum = patch.Checksum;
                info.param = patch.Parameter;
                info.next = new List<VersionInfo.NextInfo>();

                // At most one next entry is ever added here, so next.Last() in GetNewVersion is
                // that single entry when present.
                if ( !string.IsNullOrEmpty( patch.NextVersion ) )
                {
                    VersionInfo.NextInfo next = new VersionInfo.NextInfo();
                    next.version = patch.NextVersion;
                    info.next.Add(next);
                }
                info.packageName = packageName;

                versionFile.versions.Add(info);
            }

            return versionFile;
        }

        ///<summary>
        ///Get the version information for a specific version.
        ///</summary>
        public VersionInfo GetVersion(string versionName)
        {
			VersionInfo result = null;
            
			// No break: when several entries share a version name, the last one wins, unlike
			// GetMajorVersion, which keeps the first match.
			foreach (VersionInfo info in versions)
            {
                // Ordinal, case-sensitive string equality.
                if (info.version == versionName)
                {
                    result = info;
                }
            }
			
            return result;
        }

        ///<summary>
        ///Returns the version information for the major update.
        ///It has type "diff".
        ///</summary>
        ///<remarks>
        ///In case there are multiple versions satisfying the conditions,
        ///return the first one.
        ///</remarks>
        public VersionInfo GetMajorVersion()
        {
            VersionInfo result = null;

            foreach( VersionInfo info in versions)
            {
				if(
                    info.type == "diff"
					)
                {
                    result = info;
                    break;
                }
            }

            return result;
        }

        ///<summary>
        ///Check for a new version from 
        ///</summary>
        ///<remarks>
        ///The algorithm is as follows,
        ///
        ///if( no version file )
        ///{
        ///    return VersionFile.Result.Error;  //Can't get version info.
        ///}
        ///
        ///if( version file is empty )
        ///{
        ///    return VersionFile.Result.Error;  //Something is wrong with the version file.
        ///}
        ///
        ///if( version name is NULL )
        ///{
        ///    versionInfo = GetMajorVersion()
        ///    if( versionInfo is NULL )
        ///    {
        ///        //Version file was messed up.  Cannot do major update because no info about major update.
        ///        return VersionFile.Result.Error;
        ///    }
        ///
        ///    return VersionFile.Result.New;  //Always do major update.
        ///}
        ///else if( version name is empty )
        ///{
        ///    versionInfo = GetMajorVersion()
        ///    if( versionInfo is NULL )
        ///    {
        ///        //Version file was messed up.  Cannot do major update because no info about major update.
        ///        return VersionFile.Result.Error;
        ///    }
        ///
        ///    return VersionFile.Result.New;  //Always do major update.
        ///}
        ///
        ///versionInfo = GetVersion( version name )
        ///
        ///If current version isn't in the version file,
        ///then assume some kind of error occurred and perform major update.
        ///if( versionInfo is NULL )
        ///{
        ///    versionInfo = GetMajorVersion();
        ///
        ///    //Couldn't get version info for major update.
        ///    if( versionInfo is NULL )
        ///    {
        ///        return VersionFile.Result.Error;
        ///    }
        ///
        ///    return VersionFile.Result.New;  //Always do major update when version name isn't available in the version file.
        ///}
        ///
        ///There is no new version.
        ///if( versionInfo.next.Count <= 0 )
        ///{
        ///    return VersionFile.Result.Same;  //Everything is okay.
        ///}
        ///
        ///versionInfo = GetVersion( version.next.Last() )
        /////Couldn't get version info for major update.
        ///if( versionInfo is NULL )
        ///{
        ///    return VersionFile.Result.Error;
        ///}
        ///
        ///return VersionFile.Result.New;  //Everything is okay.
        ///</remarks>
        ///<returns>
        ///VersionFile.Result enum value with new version information saved to versionInfo
        ///</returns>
        public VersionFile.Result GetNewVersion(
            string versionName,
            out VersionInfo versionInfo
        )
        {
            // Cleared first so every Error path leaves the out value null.
            versionInfo = null;
            //Cannot get version info from version file.
            if(
                versions == null
            )
            {
                return VersionFile.Result.Error;
            }
            //Version file is something wrong.
            else if( versions.Count <= 0 )
            {
                return VersionFile.Result.Error;
            }
            else if( versionName == null )
            {
                versionInfo = GetMajorVersion();
                if( versionInfo == null )
                {
                    return VersionFile.Result.Error;
                }
                return VersionFile.Result.New;
            }
            else if( versionName.Length == 0 )
            {
                versionInfo = GetMajorVersion();
                if( versionInfo == null )
                {
                    return VersionFile.Result.Error;
                }
                return VersionFile.Result.New;
            }

            // The lookup is exact, so a differently cased or padded name counts as unknown and
            // falls back to the major update.
            versionInfo = GetVersion( versionName );

            //If current version isn't in the version file,
            //then assume some kind of error occurred and perform major update.
            if( versionInfo == null )
            {
                versionInfo = GetMajorVersion();
                //Couldn't get version info for major update.
                if( versionInfo == null )
                {
                    return VersionFile.Result.Error;
                }
                return VersionFile.Result.New;
            }

            //There is no new version.
            if( versionInfo.next.Count <= 0 )
            {
                return VersionFile.Result.Same;
            }

            // The next version must also be in the list; an entry that points to a missing
            // revision gives Error rather than a major update.
            versionInfo = GetVersion( versionInfo.next.Last().version );
            //Couldn't get version info for major update.
            if( versionInfo == null )
            {
                return VersionFile.Result.Error;
            }

            return VersionFile.Result.New;
        }
    }
}
