using System.Collections.Immutable;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
    public static class Units {
        /// <summary>
        /// These values match the index passed as the last argument to each BaseUnit below. They
        /// also match the order of the BaseUnits list in the static constructor.
        /// </summary>
        const int MeterIndex=0, KilogramIndex=1, SecondIndex=2, AmpereIndex=3, KelvinIndex=4, MoleIndex=5, CandelaIndex=6, RadianIndex=7, SteradianIndex=8;

		/// <summary>
		/// Static field initializers run in the order they appear in the file. A unit must
		/// therefore be declared below every unit its Factors name. If Newton moved above Meter, it
		/// would be built with a null Meter. Kilogram is built from the symbol "g" plus
		/// Prefix.Kilo.
		/// </summary>
		public static readonly Unit 
			Meter=new BaseUnit("m","metre", "Length", UnitCategory.General, 0),
			Kilogram = new BaseUnit("g", "gram", "Mass", UnitCategory.General, Prefix.Kilo, 1),
			Second=new BaseUnit("s", "second", "Time", UnitCategory.General, 2, ImmutableArray.Create(Prefix.Atto, Prefix.Femto, Prefix.Nano, Prefix.Micro, Prefix.Milli, Prefix.None)),
			Ampere = new BaseUnit("A", "ampere", "Current", UnitCategory.Electricity, 3),
			Kelvin  = new BaseUnit("K", "kelvin", "Temperature", UnitCategory.Temperature, 4),

			Mole=new BaseUnit("mol", "mole", "Amount", UnitCategory.Chemistry, 5),
			Candela   =new BaseUnit("cd", "candela", "Intensity", UnitCategory.Photometry, 6),
			Radian=new BaseUnit("rad", "radian", "Plane angle", UnitCategory.Angle, 7),
			Steradian=new BaseUnit("sr", "steradian", "Solid angle", UnitCategory.Angle, 8), 

			Percent =new DerivedUnit("%", "percent", "Percent", new Unit.Factor[0], 
					ListExtensions.AsImmutableArray(Prefix.NONE_PREFIX)),

			Empty =new DerivedUnit("", "", "", new Unit.Factor[0], 
					ListExtensions.AsImmutableArray(Prefix.NONE_PREFIX)),

			Newton = new DerivedUnit("N", "newton", "Force", UnitCategory.Mechanics,
					new Unit.Factor[] { new Unit.Factor(Meter), new Unit.Factor(Kilogram), new Unit.Factor(Second,-2d) }),

			Pascal   =new DerivedUnit("Pa", "pascal", "Pressure", UnitCategory.Mechanics,
					new Unit.Factor[] { new Unit.Factor(Meter, -1d), new Unit.Factor(Kilogram), new Unit.Factor(Second,-2d) }), 

			Joule =new DerivedUnit("J", "joule", "Energy", UnitCategory.Energy,
					new Unit.Factor[] { new Unit.Factor(Meter,2d), new Unit.Factor(Kilogram), new Unit.Factor(Second,-2d) }),

			Watt =new DerivedUnit("W", "watt", "Power", UnitCategory.Energy,
					new Unit.Factor[] { new Unit.Factor(Meter,2d), new Unit.Factor(Kilogram), new Unit.Factor(Second,-3d) }), 

			Coulomb =new DerivedUnit("C", "coulomb", "Charge", UnitCategory.Electricity,
					new Unit.Factor[] { new Unit.Factor(Second), new Unit.Factor(Ampere) }), 

			Volt =new DerivedUnit("V", "volt", "Potential", UnitCategory.Electricity,
					new Unit.Factor[] { new Unit.Factor(Meter,2d), new Unit.Factor(Kilogram), new Unit.Factor(Second,-3d), new Unit.Factor(Ampere,-1d) }),

			Ohm   =new DerivedUnit("ohm", "ohm", "Resistance", UnitCategory.Electricity,
					new Unit.Factor[] { new Unit.Factor(Meter,2d), new Unit.Factor(Kilogram), new Unit.Factor(Second,-3d), new Unit.Factor(Ampere,-2d) }), 

			Siemens   =new DerivedUnit("S", "siemens", "Conductance", UnitCategory.Electricity,
					new Unit.Factor[] { new Unit.Factor(Meter,-2d), new Unit.Factor(Kilogram,-1d), new Unit.Factor(Second,3d), new Unit.Factor(Ampere,2d) }),

			Farad  =new DerivedUnit("F", "farad", "Capacitance", UnitCategory.Electricity,
					new Unit.Factor[] { new Unit.Factor(Meter,-2d), new Unit.Factor(Kilogram,-1d), new Unit.Factor(Second,4d), new Unit.Factor(Ampere,2d) }),

			Weber  =new DerivedUnit("Wb", "weber", "Magnetic flux", UnitCategory.Magnetism,
					new Unit.Factor[] { new Unit.Factor(Meter,2d), new Unit.Factor(Kilogram), new Unit.Factor(Second,-2d), new Unit.Factor(Ampere,-1d) }), 

			Henry=new DerivedUnit("H", "henry", "Inductance", UnitCategory.Magnetism,
					new Unit.Factor[] { new Unit.Factor(Meter,2d), new Unit.Factor(Kilogram), new Unit.Factor(Second,-2d), new Unit.Factor(Ampere,-2d) }),

			Tesla =new DerivedUnit("T", "tesla", "Magnetic flux density", UnitCategory.Magnetism,
					new Unit.Factor[] { new Unit.Factor(Kilogram), new Unit.Factor(Second,-2d), new Unit.Factor(Ampere,-1d) }),

			Lumen =new DerivedUnit("lm", "lumen", "Luminous flux", UnitCategory.Photometry,
					new Unit.Factor[] { new Unit.Factor(Candela), new Unit.Factor(Steradian) }),

			Lux   =new DerivedUnit("lx", "lux", "Illuminance", UnitCategory.Photometry,
					new Unit.Factor[] { new Unit.Factor(Meter,-2d), new Unit.Factor(Candela), new Unit.Factor(Steradian) }),

			Hertz =new DerivedUnit("Hz", "hertz", "Frequency", UnitCategory.Frequency,
					new Unit.Factor[] { new Unit.Factor(Second,-1d) }), 

			Becquerel   =new DerivedUnit("Bq", "becquerel", "Activity", UnitCategory.Radiation,
					new Unit.Factor[] { new Unit.Factor(Second,-1d) }), 

			Gray  =new DerivedUnit("Gy", "gray", "Adsorbed dose", UnitCategory.Radiation,
					new Unit.Factor[] { new Unit.Factor(Meter,-2d), new Unit.Factor(Second,-2d) }), 

			Celcius    =new DerivedUnit("°C", "°C", "Temperature", UnitCategory.Temperature,
					new Unit.Factor[] { new Unit.Factor(Kelvin) });

		/// <summary>
		/// The number after the factors scales the unit against the product of those factors. For
		/// example, Hour is 3600 s, so 1.5 h is 5400 s, and Inch is 0.0254 m, so 2 in is 0.0508 m.
		/// Litre and Liter are separate instances with symbols "l" and "L". Gram shares the symbol
		/// "g" with Kilogram.
		/// </summary>
		public static readonly Unit 
			Litre=new DerivedUnit("l", "litre", "Volume", 
					new Unit.Factor[] { new Unit.Factor(Meter,3d) }, 0.001, ImmutableArray.Create(Prefix.Micro, Prefix.Milli, Prefix.None)),

			Liter=new DerivedUnit("L", "liter", "Volume", 
					new Unit.Factor[] { new Unit.Factor(Meter,3d) }, 0.001, ImmutableArray.Create(Prefix.Micro, Prefix.Milli, Prefix.None)),

			Angstrom=new DerivedUnit("Å", "ångström", "Length", 
					new Unit.Factor[] { new Unit.Factor(Meter) }, 0.0000000001),

			Barn=new DerivedUnit("b", "barn", "Cross section",
					new Unit.Factor[] { new Unit.Factor(Meter,2d) }, 0.0000000000000000000000000001), 

			Tonne   =new DerivedUnit("t", "tonne", "Mass", 
					new Unit.Factor[] { new Unit.Factor(Kilogram) }, 1000d), 

			Gram=new DerivedUnit("g", "gram", "Mass", 
					new Unit.Factor[] { new Unit.Factor(Kilogram) }, 0.001), 

			Bar  =new DerivedUnit("bar", "bar", "Pressure", 
					new Unit.Factor[] { new Unit.Factor(Pascal) }, 100000d), 

			Curie =new DerivedUnit("Ci", "curie", "Radioactivity", 
					new Unit.Factor[] { new Unit.Factor(Becquerel) }, 30700000000d), 

			Rontgen=new DerivedUnit("R", "röntgen", "Exposure to radiation",
					new Unit.Factor[] { new Unit.Factor(Coulomb), new Unit.Factor(Kilogram,-1d) }, 0.0002058),

			Rad   =new DerivedUnit("rd", "rad", "Ionizing radiation adsorbed", 
					new Unit.Factor[] { new Unit.Factor(Gray) }, 0.01), 

			Calorie = new DerivedUnit("cal", "calorie", "Energy", 
					new Unit.Factor[] { new Unit.Factor(Joule) }, 4.1868), 

			Inch  = new DerivedUnit("in", "inch", "Length", 
					new Unit.Factor[] { new Unit.Factor(Meter) }, 0.0254), 

			Pound = new DerivedUnit("lb", "pound", "Mass", 
					new Unit.Factor[] { new Unit.Factor(Kilogram) }, 0.45359237), 

			KgForce= new DerivedUnit("kgf", "kilogram-force", "Force", 
					new Unit.Factor[] { new Unit.Factor(Newton) }, 9.080665), 

			Atmosphere=new DerivedUnit("atm", "standard atmosphere", "Pressure", 
					new Unit.Factor[] { new Unit.Factor(Pascal) }, 101325d), 

			Hour  =new DerivedUnit("h", "hour", "Time",
					new Unit.Factor[] { new Unit.Factor(Second) }, 3600d), 

			Minute=new DerivedUnit("min", "minute", "Time", 
					new Unit.Factor[] { new Unit.Factor(Second) }, 60d), 

			Molar =new DerivedUnit("M", "molar", "Concentration", 
					new Unit.Factor[] { new Unit.Factor(Mole), new Unit.Factor(Meter, -3d) }, 0.001);


		/// <summary>
		/// These units carry only a quantity name and factors, with no symbol or name of their own.
		/// They are listed in DerivedByUnits but are left out of UnitInstances.
		/// </summary>
		public static readonly Unit
			CubicMeter    = new DerivedByUnit("Volume", new Unit.Factor[] { new Unit.Factor(Meter, 3d) }),
			SquareMeter   = new DerivedByUnit("Area", new Unit.Factor[] { new Unit.Factor(Meter, 2d) }),

			KgPerCubicMeter   = new DerivedByUnit("Density", new Unit.Factor[] { new Unit.Factor(Kilogram), new Unit.Factor(Meter, -3d) }),

			MeterPerSec       = new DerivedByUnit("Velocity", new Unit.Factor[] { new Unit.Factor(Meter), new Unit.Factor(Second,-1d) }),

			RadPerSec         = new DerivedByUnit("Angular velocity", new Unit.Factor[] { new Unit.Factor(Radian), new Unit.Factor(Second,-1d) }),

			M_P_S2            = new DerivedByUnit("Acceleration", new Unit.Factor[] { new Unit.Factor(Meter), new Unit.Factor(Second,-2d) }),

			M2_P_S            = new DerivedByUnit("Kinematic viscosity", new Unit.Factor[] { new Unit.Factor(Meter, 2d), new Unit.Factor(Second,-1d) }),

			NS_P_M2           = new DerivedByUnit("Dynamic viscosity", new Unit.Factor[] { new Unit.Factor(Newton), new Unit.Factor(Second), new Unit.Factor(Meter,-2d) }), 
			J_P_KM            = new DerivedByUnit("Molar entropy", new Unit.Factor[] { new Unit.Factor(Joule), new Unit.Factor(Kelvin,-1d), new Unit.Factor(Mole,-1d) }),

			MOL_P_M3          = new DerivedByUnit("Concentration", new Unit.Factor[] { new Unit.Factor(Mole), new Unit.Factor(Meter,-3d) }),

			V_P_M             = new DerivedByUnit("Electric field strength", new Unit.Factor[] { new Unit.Factor(Volt), new Unit.Factor(Meter,-1d) }),

			A_P_M             = new DerivedByUnit("Magnetic field strength", new Unit.Factor[] { new Unit.Factor(Ampere), new Unit.Factor(Meter,-1d) }), 

			CD_P_M2           = new DerivedByUnit("Luminance", new Unit.Factor[] { new Unit.Factor(Candela), new Unit.Factor(Meter,-2d) });

        internal static System.Collections.ObjectModel.ReadOnlyCollection<BaseUnit> BaseUnits;
        internal static readonly System.Collections.ObjectModel.ReadOnlyCollection<DerivedUnit> DerivedUnits;
        internal static readonly System.Collections.ObjectModel.ReadOnlyCollection<DerivedByUnit> DerivedByUnits;
        internal static readonly System.Collections.ObjectModel.ReadOnlyCollection<Unit> UnitInstances;

        /// <summary>
        /// The static constructor body runs after all the field initializers above. Every Unit
        /// field is already set by the time these lists are built.
        /// </summary>
        static Units() {

            // The fields are typed Unit, so each explicit cast throws InvalidCastException if that
            // unit is built as a different subclass. This order must match the index constants.
            BaseUnits = new System.Collections.ObjectModel.ReadOnlyCollection<BaseUnit>(
                new BaseUnit[] { (BaseUnit) Units.Meter, (BaseUnit) Units.Kilogram, (BaseUnit) Units.Second, (BaseUnit) Units.Ampere, (BaseUnit) Units.Kelvin, (BaseUnit) Units.Mole,
                    (BaseUnit) Units.Candela, (BaseUnit) Units.Radian, (BaseUnit) Units.Steradian});

            // Empty is not in this list, so it never appears in UnitInstances.
            DerivedUnits = new System.Collections.ObjectModel.ReadOnlyCollection<DerivedUnit>(
                new DerivedUnit[] { (DerivedUnit) Units.Percent, (DerivedUnit) Units.Newton, (DerivedUnit) Units.Pascal,
                    (DerivedUnit) Units.Joule, (DerivedUnit) Units.Watt, (DerivedUnit) Units.Coulomb, (DerivedUnit) Units.Volt,
                    (DerivedUnit) Units.Ohm, (DerivedUnit) Units.Siemens, (DerivedUnit) Units.Farad, (DerivedUnit) Units.Weber,
                    (DerivedUnit) Units.Henry, (DerivedUnit) Units.Tesla, (DerivedUnit) Units.Lumen, (DerivedUnit) Units.Lux,
                    (DerivedUnit) Units.Hertz, (DerivedUnit) Units.Becquerel, (DerivedUnit) Units.Gray, (DerivedUnit) Units.Celcius,
                    (DerivedUnit) Units.Litre, (DerivedUnit) Units.Liter, (DerivedUnit) Units.Angstrom, (DerivedUnit) Units.Barn,
                    (DerivedUnit) Units.Tonne, (DerivedUnit) Units.Gram, (DerivedUnit) Units.Bar, (DerivedUnit) Units.Curie,
                    (DerivedUnit) Units.Rontgen, (DerivedUnit) Units.Rad, (DerivedUnit) Units.Calorie, (DerivedUnit) Units.Inch,
                    (DerivedUnit) Units.Pound, (DerivedUnit) Units.KgForce, (DerivedUnit) Units.Atmosphere, (DerivedUnit) Units.Hour,
                    (DerivedUnit) Units.Minute, (DerivedUnit) Units.Molar});

            DerivedByUnits = new System.Collections.ObjectModel.ReadOnlyCollection<DerivedByUnit>(
                new DerivedByUnit[] { (DerivedByUnit) Units.CubicMeter, (DerivedByUnit) Units.SquareMeter, (DerivedByUnit) Units.KgPerCubicMeter, (DerivedByUnit) Units.MeterPerSec,
                    (DerivedByUnit) Units.RadPerSec, (DerivedByUnit) Units.M_P_S2, (DerivedByUnit) Units.M2_P_S, (DerivedByUnit) Units.NS_P_M2, (DerivedByUnit) Units.J_P_KM,
                    (DerivedByUnit) Units.MOL_P_M3, (DerivedByUnit) Units.V_P_M, (DerivedByUnit) Units.A_P_M, (DerivedByUnit) Units.CD_P_M2});

            // The array is sized for base and derived units only: 9 + 37 = 46 entries.
            var unitInstancesTemp = new Unit[BaseUnits.Count + DerivedUnits.Count];

            for( int ii=0; ii<BaseUnits.Count; ii++)
                unitInstancesTemp[ii] = BaseUnits[ii];

            // Derived units are placed after the base units, so DerivedUnits[0] (Percent) lands at
            // index 9.
            for (int ii=0; ii<DerivedUnits.Count; ii++)
                unitInstancesTemp[ii+BaseUnits.Count] = DerivedUnits[ii];

            // The wrapper does not copy the array. No other reference to the array exists, so its
            // contents cannot change after this.
            UnitInstances = new System.Collections.ObjectModel.ReadOnlyCollection<Unit>(unitInstancesTemp);
        }
    }
}
