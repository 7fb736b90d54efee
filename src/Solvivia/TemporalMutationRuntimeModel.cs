/*
 * Wraps temporal mutation data and tells whether it applies today.
 */
using System;


namespace ZALDELIA.Solvivia
{
	public class TemporalMutationRuntimeModel
	: BaseRuntimeModel
	{

		public TemporalMutationRuntimeModel( BaseJsonModel data )
		{
			_data = data;
		}

		public TemporalMutationJsonModel TemporalMutationData {
			get { return (_data as TemporalMutationJsonModel); }
		}

		public bool IsValid {
			get {
				// Compares as strings against the local date, so date must be stored exactly as
				// yyyy-MM-dd.
				string d = System.DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
				return TemporalMutationData.date == d;
			}
		}
	}
}
