/*
 * Pairs a depot name with its list of paths and copies both through ICloneable.
 */
using System;
using System.Collections.Generic;

namespace JALMENIA.SourceControl.Perforce
{
	public class DepotInfo:ICloneable
	{
		public string depotName;
		public List<string> Paths;

		public DepotInfo(string name, List<string> paths)
		{
			depotName = name;
			Paths = paths;
		}

		public Object Clone()
		{
			// The copy refers to this instance's same Paths list, not a new one.
			DepotInfo d = new DepotInfo(depotName, Paths);
			return d;
		}
	}
}
