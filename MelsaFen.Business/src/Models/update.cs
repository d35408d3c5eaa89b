/*
 * Describes an update manifest as plain objects: the companies eligible for an update with a
 * version and hash each, the main, Garnerix and updater applications with file names and checksum
 * strings, and storage access settings. None of these types does any work itself.
 */
using System;
using System.Collections.Generic;

namespace MelsaFen.Business.Models
{
    public class XMLModel
    {
        public List<UpdateCompany> UpdatebleCompanies { get; set; }
        public MainApplication MainApplication { get; set; }
        public GarnerixApplication GarnerixApplication { get; set; }
        /// <summary>
        /// Uses the GarnerixApplication type, like the property above it.
        /// </summary>
        public GarnerixApplication NewGarnerixApplication { get; set; }
        public UpdaterApplication UpdaterApplication { get; set; }
        public AWSS3Keys AWSS3Keys { get; set; }
        public string  MainApplicationMd5Original { get; set; }
    }
    public class UpdateCompany
    {
        public string ID { get; set; }
        public string Version { get; set; }
        public string Hash { get; set; }
    }
    public class MainApplication
    {
        /// <summary>
        /// System.Version, so versions compare part by part rather than as text.
        /// </summary>
        public Version VersionX { get; set; }
        public string ApplicationName { get; set; }
        public string FileName { get; set; }
        public string Md5 { get; set; }
    }
    public class GarnerixApplication
    {
        public Version VersionX { get; set; }
        public string ApplicationName { get; set; }
        public string FileName { get; set; }
        public string Md5 { get; set; }
    }
    public class NewGarnerixApplication
    {
        public Version VersionX { get; set; }
        public string ApplicationName { get; set; }
        public string FileName { get; set; }
        public string Md5 { get; set; }
    }
    public class UpdaterApplication
    {
        public string FileName { get; set; }
        public string UpdaterZipName { get; set; }
        public string ZipMd5 { get; set; }
    }
    /// <summary>
    /// Access key, secret key, bucket name and region endpoint for S3 storage, all kept as strings.
    /// </summary>
    public class AWSS3Keys
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string BucketName { get; set; }
        public string RegionEndpoint { get; set; }
    }
}
