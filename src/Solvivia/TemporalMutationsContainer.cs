/*
 * Holds all temporal mutation entries in one list that starts empty.
 */
using System.Collections.Generic;

namespace ZALDELIA.Solvivia
{
	public class TemporalMutationsContainer
	{
		public List<TemporalMutationJsonModel> temporalMutationJsonModels;

		public TemporalMutationsContainer()
		{
			temporalMutationJsonModels = new List<TemporalMutationJsonModel>();
		}
	}
}
