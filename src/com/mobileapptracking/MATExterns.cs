/*
 * Declares an empty internal class that adds no behavior.
 */
namespace com.mobileapptracking {
	internal class MATExterns {
	
	}
}
