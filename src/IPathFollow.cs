/*
 * Defines a contract for handing an implementer a list of Spline objects as its path.
 */
using System.Collections.Generic;
 
 
	public interface IPathFollow
	{
		void SetPathArray(List<Spline> splines);
	}
