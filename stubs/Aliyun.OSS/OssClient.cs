// 替身：阿里云 OSS SDK 在这里取不到，云端也连不上。
// 这里只写程序调用到的成员，每个存储桶就是工作目录下的 oss/<bucket>/ 文件夹，
// 上传、列举、下载都真的复制、列出（按页）、读取其中的文件；对象不存在时抛出异常。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aliyun.OSS
{
    public class OssClient
    {
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            // 本地替身不连接云端，地址和密钥不用
        }

        private const int PageSize = 100; // 一次列举最多返回的对象数

        // 存储桶对应的本地文件夹
        private static string BucketFolder(string bucketName)
        {
            return Path.Combine(Directory.GetCurrentDirectory(), "oss", bucketName);
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            string folder = BucketFolder(bucketName);
            Directory.CreateDirectory(folder);
            File.Copy(fileToUpload, Path.Combine(folder, key), true);
        }

        public ObjectListing ListObjects(ListObjectsRequest listObjectsRequest)
        {
            string folder = BucketFolder(listObjectsRequest.BucketName);
            ObjectListing listing = new ObjectListing();
            if (Directory.Exists(folder))
            {
                // 和云端一样：按键名排序，从 Marker 之后开始，一页最多 100 个，列不完时给出 NextMarker
                List<string> keys = Directory.GetFiles(folder).Select(Path.GetFileName)
                    .Where(k => string.CompareOrdinal(k, listObjectsRequest.Marker ?? "") > 0)
                    .OrderBy(k => k, StringComparer.Ordinal)
                    .ToList();
                listing.ObjectSummaries = keys.Take(PageSize).Select(k => new OssObjectSummary { Key = k }).ToList();
                listing.IsTruncated = keys.Count > PageSize;
                listing.NextMarker = listing.IsTruncated ? keys[PageSize - 1] : null;
            }
            return listing;
        }

        public OssObject GetObject(string bucketName, string key)
        {
            string path = Path.Combine(BucketFolder(bucketName), key);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("对象不存在: " + key, path);
            }
            return new OssObject { Content = File.OpenRead(path) };
        }
    }

    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName)
        {
            BucketName = bucketName;
        }

        public string BucketName { get; }

        public string Marker { get; set; }
    }

    public class ObjectListing
    {
        public IEnumerable<OssObjectSummary> ObjectSummaries { get; set; } = new List<OssObjectSummary>();

        public bool IsTruncated { get; set; }

        public string NextMarker { get; set; }
    }

    public class OssObjectSummary
    {
        public string Key { get; set; }
    }

    public class OssObject : IDisposable
    {
        public Stream Content { get; set; }

        public void Dispose()
        {
            Content?.Dispose();
        }
    }
}
