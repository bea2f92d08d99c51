/*
 * Adds database-related settings to the base tool parameters, each bound to a reserved
 * command-line option and given a sample value that the JSON help sample prints in place of an
 * empty scalar. It also adds a connection list with no command-line binding.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace NorveRel.CommandLine
{
	public class DbToolParametersBase : ToolParametersBase
	{
		[ToolReservedParameterReference(ToolReservedParameters.DbConnection)]
	  	[ParameterSampleValue("\"db1\"")]	    	
	    public string ConnectionName { get; set; }
		
	    [ToolReservedParameterReference(ToolReservedParameters.Organism)]
	  	[ParameterSampleValue("\"Arabidopsis thaliana\"")]	  	
	    public string OrganismNameOrId { get; set; } 
		
		[ToolReservedParameterReference(ToolReservedParameters.MapSet)]
	  	[ParameterSampleValue("\"TAIR10\"")]	  	
	    public string MapSetAccessionOrId { get; set; }
		
		[ToolReservedParameterReference(ToolReservedParameters.Track)]
	    [ParameterSampleValue("\"Markers\"")]
	  	public string TrackName { get; set; }

		/// <summary>
		/// The sample is a JSON array, while on the command line AutoAddParameters fills this from
		/// a comma-separated list with duplicates dropped.
		/// </summary>
		[ToolReservedParameterReference(ToolReservedParameters.Qualifiers)]
	    [ParameterSampleValue("[\"locus_tag\",\"gene_id\"]")]
	  	public ICollection<string> Qualifiers { get; set; }

	    [Description("List of available connections")]
	    public IList<DbToolConnection> Connections { get; set; }
	}
}
