using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


/// <summary>
/// Catalog represents the aggregate set of data defined in the colARMix XML catalog.
/// This level of aggregation is used to provide structured access to the catalog data
/// within the ColARMix iPad App
/// </summary>
public class Catalog
{
    /// <summary>
    /// Catalog constructor is private - use the static methods to instantiate
    /// </summary>
    /// <param name="xml"></param>
    private Catalog(string xml)
    {
        // Deserialize the file.
        try
        {
            // Deserialization errors are caught below and reported through errorLoading rather
            // than thrown.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RootNode));
            Root = xmlSerializer.Deserialize(CreateXmlReader(xml)) as RootNode;
        }
        catch(Exception)
        {
            errorLoading = true;
        }
        // Also covers XML that parses but whose root is not a RootNode, since the "as" cast then
        // gives null.
        if(Root == null)
        {
            errorLoading = true;
            Logger.Log(this, "Could not deserialize XML");
        }
    }

    /// <summary>
    /// Create a Catalog object model from a file
    /// </summary>
    public static Catalog LoadFromFile(string filePath)
    {
        try
        {
			// Read as UTF-16 ("Unicode"); a file saved in another encoding can fail to parse and
			// give a Catalog with errorLoading set.
			return Catalog.LoadFromString(File.ReadAllText(filePath, System.Text.Encoding.Unicode));
        }
        catch (IOException e)
        {
            // Only IOException is caught; other failures, such as access denied or a bad path,
            // propagate to the caller.
            Logger.Log("Catalog", "IO Exception reading XML from " + filePath);
            Logger.Log("Catalog", e.ToString());
            return null;
        }
    }

    /// <summary>
    /// Parses the string and returns a catalog object
    /// hungrily - If we can't parse it we've already paid the cost of downloading
    /// We don't want to realise that at runtime.
    /// </summary>
    /// <param name="contents"></param>
    /// <returns></returns>
    public static Catalog LoadFromString(string contents)
    {
        return new Catalog(contents);
    }

    public RootNode Root { get; set; }

    public bool errorLoading
    {
        get; private set;
    }

    /// <summary>
    /// Only the PagePackNode part of the catalog needs to be saved/loaded
    /// </summary>
    /// <param name="node"></param>
    /// <param name="path"></param>
    public static void SavePagePackNode(PagePackNode node, string path)
    {
		// StreamWriter uses UTF-8 by default, which LoadPagePackNode detects when reading the
		// file back.
		using (StreamWriter writer = new StreamWriter (path))
		{
			XmlSerializer xmlSerializer = new XmlSerializer (typeof(PagePackNode));
			xmlSerializer.Serialize (writer, node);
			// Redundant with the using block, which disposes and closes the writer anyway.
			writer.Close ();
		}
    }

    public static string GetPagePackNodeAsString(PagePackNode node)
    {
        // The XML declaration from a StringWriter names utf-16 as the encoding.
        string result = null;
        using (StringWriter writer = new StringWriter())
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(PagePackNode));
            xmlSerializer.Serialize(writer, node);
            result = writer.ToString();
        }
        return result;
    }


    /// <summary>
    /// Only the PagePackNode part of the catalog needs to be saved/loaded
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static PagePackNode LoadPagePackNode(string path)
    {
		return LoadPagePackNodeFromString( File.ReadAllText (path) );
    }


    /// <summary>
    /// Only the PagePackNode part of the catalog needs to be saved/loaded
    /// </summary>
    /// <param name="xmlContents"></param>
    /// <returns></returns>
    public static PagePackNode LoadPagePackNodeFromString(string xmlContents)
    {
        try
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(PagePackNode));
            // Returns null on any parse failure, so callers cannot tell a bad file from a wrong
            // root element.
            return xmlSerializer.Deserialize(CreateXmlReader(xmlContents)) as PagePackNode;    
        }
        catch(Exception)
        {
            return null;
        }        
    }

    /// <summary>
    /// Creates a reader for the XML text that does not resolve external entities
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    private static XmlReader CreateXmlReader(string xml)
    {
        XmlReaderSettings settings = new XmlReaderSettings();
        // Ignoring the DTD and clearing the resolver stops entity definitions and external
        // resources from being processed while parsing downloaded XML.
        settings.DtdProcessing = DtdProcessing.Ignore;
        settings.XmlResolver = null;
        return XmlReader.Create(new StringReader(xml), settings);
    }

    #region Schema Classes
    /// <summary>
    /// RootNode of serialised catalog XML structure
    /// </summary>
    [XmlRoot("ColARMix")]
    public class RootNode
        {

        /// <summary>
        /// Catalog element
        /// </summary>
        public CatalogNode Catalog { get; set; }
        /// <summary>
        /// Access Parameters of the catalog
        /// </summary>
        [XmlElement("AccessParameters")]
        public AccessParametersNode AccessParameters { get; set; }

    }


    /// <summary>
    /// CatalogNode structure.
    /// This should have all the page packs - both hidden and public.
    /// When we do an update we get the latest one of these down (non-hidden content at least)
    /// </summary>
    public class CatalogNode
    {
        /// <summary>
        /// Catalog guid
        /// </summary>
        [XmlAttribute("guid")]
        public Guid Guid { get; set; }

        /// <summary>
        /// Catalog format version number
        /// </summary>
        [XmlAttribute("format")]
        public int FormatVersion { get; set; }

        /// <summary>
        /// Page Packs published under this catalog
        /// </summary>
        [XmlElement("PagePack")]
        public List<PagePackNode> PagePacks { get; set; }
    }


    /// <summary>
    /// Text with a language attribute
    /// </summary>
    public class TextLangNode
    {
        /// <summary>
        /// Bound to the standard xml:lang attribute through the XML namespace.
        /// </summary>
        [XmlAttribute(AttributeName = "lang", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string Lang { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    /// <summary>
    /// AssetNode structure - contains the resources for the page
    /// </summary>
    public class AssetNode
    {
        /// <summary>
        /// Platform Code of this asset,
        /// e.g. colARMix app uses Apple.Ipad.ColARMix
        /// </summary>
        [XmlAttribute("platform")]
        public string PlatformCode { get; set; }

        /// <summary>
        /// Minimum app version required to support this asset
        /// </summary>
        [XmlAttribute("minAppVersion")]
        public int MinAppVersion { get; set; }

        /// <summary>
        /// Resource containing asset bundle contents
        /// </summary>
        public ResourceNode Bundle { get; set; }
    }


    /// <summary>
    /// PageNode structure for a page in a pagePack
    /// </summary>
    public class PageNode
    {
        /// <summary>
        /// Page code used in UI (may not be unique across page packs)
        /// </summary>
        [XmlAttribute("code")]
        public string PageCode { get; set; }
        /// <summary>
        /// Name representations of the page
        /// </summary>
        [XmlElement("Name")]
        public List<TextLangNode> Names { get; set; }

        /// <summary>
        /// Description representations of the page, must have an english default
        /// </summary>
        [XmlElement("Description")]
        public List<TextLangNode> Descriptions { get; set; }

        /// <summary>
        /// Thumbnail representation of the page
        /// </summary>
        public ResourceNode Thumbnail { get; set; }

        /// <summary>
        /// Preview of representation of the page
        /// </summary>
        public ResourceNode Preview { get; set; }

        /// <summary>
        /// Printable representation of the page
        /// </summary>
        public ResourceNode PrintablePage { get; set; }
    }


    /// <summary>
    /// PagePackNode structure
    /// </summary>
    public class PagePackNode
        {
        /// <summary>
        /// Page Pack code used in UI
        /// </summary>
        [XmlAttribute("code")]
        public string PagePackCode { get; set; }
        /// <summary>
        /// Version number of this pack, assumed to be incremental
        /// </summary>
        [XmlAttribute("version")]
        public int VersionNumber { get; set; }
        /// <summary>
        /// Revision number of this pack
        /// </summary>
        [XmlAttribute("revision")]
        public string Revision { get; set; }
        /// <summary>
        /// Name representations of the page pack
        /// </summary>
        [XmlElement("Name")]
        public List<TextLangNode> Names { get; set; }

        /// <summary>
        /// Description representations of the page pack, must have an english default
        /// </summary>
        [XmlElement("Description")]
        public List<TextLangNode> Descriptions { get; set; }

        /// <summary>
        /// In App purchase code to unlock content
        /// </summary>
        public string InAppPurchaseCode { get; set; }

        /// <summary>
        /// Name of company that brought version of app for iPhone/iPad App Store
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// True if page pack should be hidden (i.e. internal use only)
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Resource containing tracking data
        /// </summary>
        public ResourceNode TrackingZip { get; set; }
        /// <summary>
        /// Resource containing thumbnail image of page pack
        /// </summary>
        public ResourceNode Thumbnail { get; set; }

        /// <summary>
        /// Pages in the pack
        /// </summary>
        [XmlArrayItem("Page")]
        public List<PageNode> Pages { get; set; }

        /// <summary>
        /// asset bundles for app in pack
        /// </summary>
        [XmlArrayItem("Asset")]
        public List<AssetNode> Assets { get; set; }
    }


    /// <summary>
    /// Resource structure
    /// </summary>
    public class ResourceNode
    {
        /// <summary>
        /// An attribute that is missing or badly formed for Guid or int makes the whole
        /// deserialization fail.
        /// </summary>
        [XmlAttribute("guid")]
        public Guid Guid { get; set; }

        [XmlAttribute("hash")]
        public string Hash {get; set; }

        /// <summary>
        /// Size of the resource bytes
        /// </summary>
        [XmlAttribute("size")]
        public int Size { get; set; }
    }

    /// <summary>
    /// Mapped as child elements because no attribute mapping is given.
    /// </summary>
    public class AccessParametersNode
    {
        /// <summary>
        /// Gets or sets the country code.
        /// </summary>
        /// <value>The country code.</value>
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets or sets the IPAddress.
        /// </summary>
        /// <value>The IPAddress.</value>
        public string IPAddress { get; set; }
    }

    #endregion
}
