/*
 * Builds a uH subtype by passing 1 and a dimension vector holding a single 1 to the base
 * constructor, and keeps its symbol in E and its prefix in n. om and oB both return the Prefix.YB
 * text followed by the symbol when withPrefix is set and the prefix is not NONE, and the bare
 * symbol otherwise. ot returns 1, and oS offers the thousand-step prefixes.
 */
using System;

using GaltaVan.Util;

namespace k{
	internal sealed partial class uQ: uH{
		/// <summary> 
		/// Constructor
		/// </summary>
		internal uQ(string symbol,string name,string description,ZY system,int dimension):base(1,DimensionVector(dimension),true,false,description,system){
			E = symbol;
			n = Prefix.NONE;
		}
		internal uQ(string symbol,string name,string description,ZY system,Prefix prefix,int dimension):base(1,DimensionVector(dimension),true,false,description,system){
			E = symbol;
			n = prefix;
			// Checked after the fields are set, so a prefix whose G is false throws before the
			// object can be used.
			if(!prefix.G) throw new ArgumentException("Prefix must be valid");
		}
		/// <summary>
		/// Builds a nine-slot vector with a 1 at the dimension: for example, 2 gives
		/// [0,0,1,0,0,0,0,0,0]. A dimension outside 0..8 throws IndexOutOfRangeException.
		/// </summary>
		private static double[] DimensionVector(int dimension){
			double[] vector = new double[9];
			vector[dimension]++;
			return vector;
		}

		public override string om(bool withPrefix,ZI settings){
			if(withPrefix && n!=Prefix.NONE) return Prefix.YB(n)+E;
			return E;
		}

		public override string oB(bool withPrefix,ZI settings){
			if(withPrefix && n!=Prefix.NONE) return Prefix.YB(n)+E;
			return E;
		}

		public override double ot(){
			return 1;
		}

		public override Prefix oU(){
			return n;
		}

		public override Prefix[] oS(){
			return Prefix.THOUSAND_PREFIXES;
		}
	}
}
