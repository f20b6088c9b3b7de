/*
 * Defines a fixed catalogue of measurement units as static fields and groups them into lookup
 * collections when the class is first used. Nine base units are SingleUnit instances, each given a
 * power index from 0 to 8. DerivedUnit instances are built from factors of earlier units,
 * optionally with a scale number or a restricted prefix list. MultipleUnit instances are
 * compositions given only a quantity name and factors. Field initializers run top to bottom, so a
 * unit can reference only units declared above it. The static constructor then collects the base
 * and derived units into UnitInstances in power-index order.
 */
using System.Collections.Immutable;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
    /// <summary>
    /// Every unit is created once, during type initialization, and held in a static field; an
    /// exception in any initializer or in the static constructor makes the whole class unusable
    /// with a TypeInitializationException.
    /// </summary>
    public static class Units {
        /// <summary>
        /// These values match the index passed as the last argument to each SingleUnit below. They
        /// also match the order of the BaseUnits list in the static constructor.
        /// </summary>
        const int MeterIndex=0, KilogramIndex=1, SecondIndex=2, AmpereIndex=3, KelvinIndex=4, MoleIndex=5, CandelaIndex=6, RadianIndex=7, SteradianIndex=8;

		/// <summary>
		/// The last constructor argument of each SingleUnit is its power index, equal to the
		/// matching constant above and to its slot in BaseUnits. Kilogram carries the symbol "g"
		/// with Prefix.Kilo rather than a symbol of its own. Second accepts only the listed
		/// prefixes, from Atto up to None, and Percent and Empty allow only the none prefix. Only
		/// the first five base units get a specific SI_TYPE; Mole, Candela, Radian and Steradian
		/// use Unspecified. Newton, for example, lists Meter and Kilogram with no exponent and
		/// Second with -2.
		/// </summary>
		public static readonly Unit 
			Meter=new SingleUnit("m","metre", "Length", SI_TYPE.Meter, 0),
			Kilogram = new SingleUnit("g", "gram", "Mass", SI_TYPE.Kilogram, Prefix.Kilo, 1),
			Second=new SingleUnit("s", "second", "Time", SI_TYPE.Second, 2, ImmutableArray.Create(Prefix.Atto, Prefix.Femto, Prefix.Nano, Prefix.Micro, Prefix.Milli, Prefix.None)),
			Ampere = new SingleUnit("A", "ampere", "Current", SI_TYPE.Ampere, 3),
			Kelvin  = new SingleUnit("K", "kelvin", "Temperature", SI_TYPE.Kelvin, 4),

			Mole=new SingleUnit("mol", "mole", "Amount", SI_TYPE.Unspecified, 5),
			Candela   =new SingleUnit("cd", "candela", "Intensity", SI_TYPE.Unspecified, 6),
			Radian=new SingleUnit("rad", "radian", "Plane angle", SI_TYPE.Unspecified, 7),
			Steradian=new SingleUnit("sr", "steradian", "Solid angle", SI_TYPE.Unspecified, 8), 

			Percent =new DerivedUnit("%", "percent", "Percent", new Unit.MultipleUnitFactor[0], 
					ListExtensions.AsImmutableArray(Prefix.NONE_PREFIX)),

			Empty =new DerivedUnit("", "", "", new Unit.MultipleUnitFactor[0], 
					ListExtensions.AsImmutableArray(Prefix.NONE_PREFIX)),

			Newton = new DerivedUnit("N", "newton", "Force", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter), new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-2d) }),

			Pascal   =new DerivedUnit("Pa", "pascal", "Pressure", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter, -1d), new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-2d) }), 

			Joule =new DerivedUnit("J", "joule", "Energy", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,2d), new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-2d) }),

			Watt =new DerivedUnit("W", "watt", "Power", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,2d), new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-3d) }), 

			Coulomb =new DerivedUnit("C", "coulomb", "Charge", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Second), new Unit.MultipleUnitFactor(Ampere) }), 

			Volt =new DerivedUnit("V", "volt", "Potential", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,2d), new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-3d), new Unit.MultipleUnitFactor(Ampere,-1d) }),

			Ohm   =new DerivedUnit("ohm", "ohm", "Resistance", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,2d), new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-3d), new Unit.MultipleUnitFactor(Ampere,-2d) }), 

			Siemens   =new DerivedUnit("S", "siemens", "Conductance", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,-2d), new Unit.MultipleUnitFactor(Kilogram,-1d), new Unit.MultipleUnitFactor(Second,3d), new Unit.MultipleUnitFactor(Ampere,2d) }),

			Farad  =new DerivedUnit("F", "farad", "Capacitance", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,-2d), new Unit.MultipleUnitFactor(Kilogram,-1d), new Unit.MultipleUnitFactor(Second,4d), new Unit.MultipleUnitFactor(Ampere,2d) }),

			Weber  =new DerivedUnit("Wb", "weber", "Magnetic flux", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,2d), new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-2d), new Unit.MultipleUnitFactor(Ampere,-1d) }), 

			Henry=new DerivedUnit("H", "henry", "Inductance", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,2d), new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-2d), new Unit.MultipleUnitFactor(Ampere,-2d) }),

			Tesla =new DerivedUnit("T", "tesla", "Magnetic flux density", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Second,-2d), new Unit.MultipleUnitFactor(Ampere,-1d) }),

			Lumen =new DerivedUnit("lm", "lumen", "Luminous flux", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Candela), new Unit.MultipleUnitFactor(Steradian) }),

			Lux   =new DerivedUnit("lx", "lux", "Illuminance", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,-2d), new Unit.MultipleUnitFactor(Candela), new Unit.MultipleUnitFactor(Steradian) }),

			Hertz =new DerivedUnit("Hz", "hertz", "Frequency", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Second,-1d) }), 

			Becquerel   =new DerivedUnit("Bq", "becquerel", "Activity", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Second,-1d) }), 

			Gray  =new DerivedUnit("Gy", "gray", "Adsorbed dose", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,2d), new Unit.MultipleUnitFactor(Second,-2d) }), 

			Celcius    =new DerivedUnit("°C", "°C", "Temperature", SI_TYPE.Unspecified,
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Kelvin) });

		/// <summary>
		/// Units in this block take a trailing number that scales their factor list: Hour is 3600
		/// times Second, and Litre is 0.001 times Meter cubed. Factors can also be derived units,
		/// so Bar is 100000 Pascal and Rad is 0.01 Gray. Static initializers run in textual order,
		/// so each referenced field must be declared earlier; a field declared later would still
		/// read null here. Gram reuses the symbol "g" of Kilogram, and Litre and Liter differ only
		/// in letter case.
		/// </summary>
		public static readonly Unit 
			Litre=new DerivedUnit("l", "litre", "Volume", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,3d) }, 0.001, ImmutableArray.Create(Prefix.Micro, Prefix.Milli, Prefix.None)),

			Liter=new DerivedUnit("L", "liter", "Volume", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,3d) }, 0.001, ImmutableArray.Create(Prefix.Micro, Prefix.Milli, Prefix.None)),

			Angstrom=new DerivedUnit("Å", "ångström", "Length", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter) }, 0.0000000001),

			Barn=new DerivedUnit("b", "barn", "Cross section",
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter,2d) }, 0.0000000000000000000000000001), 

			Tonne   =new DerivedUnit("t", "tonne", "Mass", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Kilogram) }, 1000d), 

			Gram=new DerivedUnit("g", "gram", "Mass", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Kilogram) }, 0.001), 

			Bar  =new DerivedUnit("bar", "bar", "Pressure", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Pascal) }, 100000d), 

			Curie =new DerivedUnit("Ci", "curie", "Radioactivity", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Becquerel) }, 37000000000d), 

			Rontgen=new DerivedUnit("R", "röntgen", "Exposure to radiation",
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Coulomb), new Unit.MultipleUnitFactor(Kilogram,-1d) }, 0.000258),

			Rad   =new DerivedUnit("rd", "rad", "Ionizing radiation adsorbed", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Gray) }, 0.01), 

			Calorie = new DerivedUnit("cal", "calorie", "Energy", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Joule) }, 4.1868), 

			Inch  = new DerivedUnit("in", "inch", "Length", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter) }, 0.0254), 

			Pound = new DerivedUnit("lb", "pound", "Mass", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Kilogram) }, 0.45359237), 

			KgForce= new DerivedUnit("kgf", "kilogram-force", "Force", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Newton) }, 9.80665), 

			Atmosphere=new DerivedUnit("atm", "standard atmosphere", "Pressure", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Pascal) }, 101325d), 

			Hour  =new DerivedUnit("h", "hour", "Time",
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Second) }, 3600d), 

			Minute=new DerivedUnit("min", "minute", "Time", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Second) }, 60d), 

			Molar =new DerivedUnit("M", "molar", "Concentration", 
					new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Mole), new Unit.MultipleUnitFactor(Meter, -3d) }, 1000d);


		/// <summary>
		/// These units get a quantity name and factors but no symbol. Several share a dimension
		/// with named units: CubicMeter with Litre and Liter, MOL_P_M3 with Molar. Hertz and
		/// Becquerel also have identical factors, so one dimension can match more than one field.
		/// </summary>
		public static readonly Unit
			CubicMeter    = new MultipleUnit("Volume", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter, 3d) }),
			SquareMeter   = new MultipleUnit("Area", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter, 2d) }),

			KgPerCubicMeter   = new MultipleUnit("Density", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Kilogram), new Unit.MultipleUnitFactor(Meter, -3d) }),

			MeterPerSec       = new MultipleUnit("Velocity", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter), new Unit.MultipleUnitFactor(Second,-1d) }),

			RadPerSec         = new MultipleUnit("Angular velocity", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Radian), new Unit.MultipleUnitFactor(Second,-1d) }),

			M_P_S2            = new MultipleUnit("Acceleration", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter), new Unit.MultipleUnitFactor(Second,-2d) }),

			M2_P_S            = new MultipleUnit("Kinematic viscosity", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Meter, 2d), new Unit.MultipleUnitFactor(Second,-1d) }),

			NS_P_M2           = new MultipleUnit("Dynamic viscosity", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Newton), new Unit.MultipleUnitFactor(Second), new Unit.MultipleUnitFactor(Meter,-2d) }), 
			J_P_KM            = new MultipleUnit("Molar entropy", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Joule), new Unit.MultipleUnitFactor(Kelvin,-1d), new Unit.MultipleUnitFactor(Mole,-1d) }),

			MOL_P_M3          = new MultipleUnit("Concentration", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Mole), new Unit.MultipleUnitFactor(Meter,-3d) }),

			V_P_M             = new MultipleUnit("Electric field strength", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Volt), new Unit.MultipleUnitFactor(Meter,-1d) }),

			A_P_M             = new MultipleUnit("Magnetic field strength", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Ampere), new Unit.MultipleUnitFactor(Meter,-1d) }), 

			CD_P_M2           = new MultipleUnit("Luminance", new Unit.MultipleUnitFactor[] { new Unit.MultipleUnitFactor(Candela), new Unit.MultipleUnitFactor(Meter,-2d) });

        /// <summary>
        /// Set in the static constructor, which runs after every field initializer above, so the
        /// casts there see unit fields that are already assigned.
        /// </summary>
        internal static System.Collections.ObjectModel.ReadOnlyCollection<SingleUnit> BaseUnits;
        internal static readonly System.Collections.ObjectModel.ReadOnlyCollection<DerivedUnit> DerivedUnits;
        internal static readonly System.Collections.ObjectModel.ReadOnlyCollection<MultipleUnit> DerivedByUnits;
        internal static readonly System.Collections.ObjectModel.ReadOnlyCollection<Unit> UnitInstances;

        /// <summary>
        /// Base units first, in power-index order, then the derived units: index i below
        /// Unit.UNITS_COUNT is the unit of power i, and symbols are looked up in this order.
        /// </summary>
        internal static System.Collections.ObjectModel.ReadOnlyCollection<Unit> allUnits { get { return UnitInstances; } }
        /// <summary>
        /// Returns the same instance as allUnits.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<Unit> AllUnits { get { return UnitInstances; } }

        /// <summary>
        /// Runs once, before the first use of the class and after all static field initializers. It
        /// creates no units and only groups the existing fields.
        /// </summary>
        static Units() {

            // Order must follow the index constants, from Meter at 0 to Steradian at 8. Each cast
            // throws InvalidCastException, surfacing as TypeInitializationException, if the field
            // was built as a different Unit subtype.
            BaseUnits = new System.Collections.ObjectModel.ReadOnlyCollection<SingleUnit>(
                new SingleUnit[] { (SingleUnit) Units.Meter, (SingleUnit) Units.Kilogram, (SingleUnit) Units.Second, (SingleUnit) Units.Ampere, (SingleUnit) Units.Kelvin, (SingleUnit) Units.Mole,
                    (SingleUnit) Units.Candela, (SingleUnit) Units.Radian, (SingleUnit) Units.Steradian});

            // Lists the 37 derived units from both blocks above. Empty is declared but not listed,
            // so it gets no slot in UnitInstances. The order here fixes each unit's position after
            // the base units.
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

            // The MultipleUnit fields in declaration order, kept in their own collection and never
            // copied into UnitInstances.
            DerivedByUnits = new System.Collections.ObjectModel.ReadOnlyCollection<MultipleUnit>(
                new MultipleUnit[] { (MultipleUnit) Units.CubicMeter, (MultipleUnit) Units.SquareMeter, (MultipleUnit) Units.KgPerCubicMeter, (MultipleUnit) Units.MeterPerSec,
                    (MultipleUnit) Units.RadPerSec, (MultipleUnit) Units.M_P_S2, (MultipleUnit) Units.M2_P_S, (MultipleUnit) Units.NS_P_M2, (MultipleUnit) Units.J_P_KM,
                    (MultipleUnit) Units.MOL_P_M3, (MultipleUnit) Units.V_P_M, (MultipleUnit) Units.A_P_M, (MultipleUnit) Units.CD_P_M2});

            // 9 base units plus 37 derived units give 46 slots; DerivedByUnits is left out.
            var unitInstancesTemp = new Unit[BaseUnits.Count + DerivedUnits.Count];

            // Slots 0 to 8 take the base units in index order, so slot i holds the unit of power
            // i.
            for( int ii=0; ii<BaseUnits.Count; ii++)
                unitInstancesTemp[ii] = BaseUnits[ii];

            // Derived units follow at offset BaseUnits.Count: Percent lands in slot 9, Newton in
            // slot 10 and Molar in slot 45.
            for (int ii=0; ii<DerivedUnits.Count; ii++)
                unitInstancesTemp[ii+BaseUnits.Count] = DerivedUnits[ii];

            // ReadOnlyCollection wraps the array instead of copying it; no other reference to the
            // array remains after the constructor ends, so the contents stay as filled here.
            UnitInstances = new System.Collections.ObjectModel.ReadOnlyCollection<Unit>(unitInstancesTemp);
        }
    }
}
