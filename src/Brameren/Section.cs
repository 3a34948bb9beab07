/*
 * Declares data and change kinds; Created aliases Added, so the two compare equal.
 */
using System.Collections.Generic;

namespace Brameren
{
	public enum DataType{Int, Float, Str, List, Dictionary}
	public enum SectionChange{Added, Deleted, Modified, Finish, Created = Added}
}
