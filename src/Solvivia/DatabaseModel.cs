/*
 * Container for the list of content packages, which starts empty.
 */
using System.Collections.Generic;

namespace ZALDELIA.Solvivia
{
	public class DatabaseModel
	{
		public List<PackageModel> packages;

		public DatabaseModel()
		{
			packages = new List<PackageModel>();
		}
	}
}
