// Stand-in for XFur Studio Mobile's serializable fur material property set (no properties are read here).
namespace XFurStudioMobile
{
	[System.Serializable]
	public class XFur_MaterialProperties { }
}
