/*
 * Carries the listed projects as a List of RmpProject.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class ListProjectsResponse {
		public List<RmpProject> ListProjects { get; set; }
	}
}
