/*
 * Screen orientations, including square and unknown shapes.
 */
namespace CALBEREL.SoldeTor.UI.Views {
	public enum InterfaceOrientations {
		Landscape,
		Portrait,
		Square,
		Unknown
	}
}
