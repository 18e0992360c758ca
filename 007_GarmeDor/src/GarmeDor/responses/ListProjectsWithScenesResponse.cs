/*
 * Projects with their scenes, under the same ListProjects property name.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListProjectsWithScenesResponse {
		public List<RmpProjectWithScenesDTO> ListProjects { get; set; }
	}
}
