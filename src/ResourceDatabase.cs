/*
 * Keeps an XML-serializable record of page packs and a cache of file SHA-1 hashes keyed by path,
 * so a file is rehashed only when its last-write time changes. GetHash looks up or creates a
 * HashRecord in root and compares the stored ticks with the file's UTC last-write ticks. On a miss
 * it hashes the file, timing the work with a shared Stopwatch. The whole root node round-trips
 * through XmlSerializer as a string or a file, and Report logs hit and miss counts and time spent
 * hashing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

public class ResourceDatabase {
    [XmlRoot("ResourceDatabase")]
    public class RootNode {
        public RootNode() {
            PagePacks = new List<PagePackNode>();
            HashRecords = new List<HashRecord>();
        }
        /// <summary>
        /// With no wrapper element, each pack is written as a repeated PagePack element directly
        /// under the root, unlike HashRecords, which sit inside one HashRecords element.
        /// </summary>
        [XmlElement("PagePack")]
        public List<PagePackNode> PagePacks { get; set; }

        [XmlArray("HashRecords"), XmlArrayItem("HashRecord")]
        public List<HashRecord> HashRecords { get; set; }

        public HashRecord GetHashRecord(string path) {
            // Linear search returning the first match, or null when the path has no record.
            return HashRecords.FirstOrDefault(r => r.path == path);
        }
    }

    public class PagePackNode {
        [XmlAttribute("code")]
        public string PagePackCode { get; set; }
		/// <summary>
		/// As a public field without attributes, this is serialized as a child element rather than
		/// an XML attribute.
		/// </summary>
		public int displayOrder;
    }

    public class HashRecord {
        [XmlAttribute("path")]
        public string path { get; set; }

        [XmlAttribute("lastcheckhash")]
        public string LastCheckHash { get; set; }

        [XmlAttribute("lastmodified")]
        public long LastModifiedTime { get; set; }
    }

	public ResourceDatabase()  {
        root = new RootNode();
    }

	public int CacheHits { get; private set; }
	public int CacheMisses { get; private set; }
    public long totalHashTicks { get; private set; }

    public RootNode root { get; set; }
    private Stopwatch stopWatch = new Stopwatch();

    /// <summary>
    /// When false, lookups are skipped and new records are never added to root, so every call
    /// hashes the file.
    /// </summary>
    private bool UseCache = true;

    public string GetHash(string path) {
        // A missing file returns an empty string without touching records or counters.
        if (!File.Exists(path))
            return string.Empty;
        
        long timestamp = File.GetLastWriteTimeUtc(path).Ticks;
        HashRecord r = null;

        if (UseCache)
            r = root.GetHashRecord(path);

        if (r != null)
        {
			// Only an exact tick match counts as a hit; any other write time, earlier or later,
			// falls through and the stored hash is overwritten.
			if(timestamp == r.LastModifiedTime)
            {
                CacheHits++;
                return r.LastCheckHash;
            }
        }
        else
        {
            // A new record is created even when caching is off, so the hashing code below always
            // has a record to fill.
            r = new HashRecord();
            r.path = path;
            if (UseCache)
                root.HashRecords.Add(r);
        }

        CacheMisses++;

        // Reset before Start so elapsed ticks cover only this hash before they are added to the
        // running total.
        stopWatch.Reset();
        stopWatch.Start();
        r.LastCheckHash = HashUtils.GenerateSHA1HashForFile(r.path);
        stopWatch.Stop();

        totalHashTicks += stopWatch.ElapsedTicks;

        r.LastModifiedTime = timestamp;
        return r.LastCheckHash;
    }

    public PagePackNode GetPagePackRecord(string code) {
        return root.PagePacks.FirstOrDefault(pp => pp.PagePackCode == code);
    }

    public PagePackNode GetOrCreatePagePackRecord(string code) {
        var r = GetPagePackRecord(code);
        if (r == null) {
            r = new PagePackNode();
            r.PagePackCode = code;
            root.PagePacks.Add(r);
        }
        return r;
    }

    public void Report() {
		var ts = new TimeSpan(this.totalHashTicks);
        Logger.Log(this, "Saving Resource Database. Hits: " + CacheHits + " Misses: " + CacheMisses + " Time spent hashing: " + ts.TotalMilliseconds + "ms");
    }

    public static ResourceDatabase LoadResourceDatabase(string xml)  {
        ResourceDatabase r = new ResourceDatabase();
        // Null XML yields an empty database with a fresh root.
        if (xml != null) {
            // deserialize it
            XmlSerializer serializer = new XmlSerializer(typeof(RootNode));
			r.root = serializer.Deserialize(new StringReader(xml)) as RootNode;
        }
        return r;
    }

	public static string ResourceDatabaseAsString(ResourceDatabase rd)
	{
		string outString;
		using (var writer = new StringWriter()) {
			 var serializer = new XmlSerializer(typeof(RootNode));
			 serializer.Serialize(writer, rd.root);
			 outString = writer.ToString();
		}

		return outString;
	}

	public static void SaveResourceDatabase(ResourceDatabase rd, string path) {
        using (var writer = new StreamWriter(path))  {
            var serializer = new XmlSerializer(typeof(RootNode));
            serializer.Serialize(writer, rd.root);
            writer.Close();
        }
    }
}
