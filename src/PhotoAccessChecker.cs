using UnityEngine;

public class PhotoAccessChecker {

	/**
	 * Reports access to the photo gallery. Always reports access (1).
	 */
	public static int CheckPhotoGalleryAccess() {
		// Always returns 1, so callers always see access granted.
		return 1;
	}
}
