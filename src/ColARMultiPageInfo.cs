/*
 * Holds a page's six side targets and its 3D target size, which the studio manager's Register
 * copies onto the page.
 */
using UnityEngine;

public class ColARMultiPageInfo : PageInfo
{
	public QuiverMultiPageTarget TopSide;
	public QuiverMultiPageTarget BottomSide;
	public QuiverMultiPageTarget LeftSide;
	public QuiverMultiPageTarget RightSide;
	public QuiverMultiPageTarget FrontSide;
	public QuiverMultiPageTarget BackSide;

	public Vector3 TargetSize = Vector3.one;
}
