namespace GaltaVan.Util
{
	/// <summary>
	/// ExtType is an exended type that keeps track of whether it's
	/// been defined. The natural use is thougth a template class,
	/// e.g. template&lt;class T&gt;class Def. Since C# does not 
	/// support templates we use inheritance instead. The 
	/// inheriting class must defined get() and set() methods as:
	/// 
	/// public int get()
	/// {
    ///		    access();    // checks that the variable has been defined
    ///		    return val;
    ///	}
    ///	
	/// public void set(int val)
	/// {
    ///		    this.val = val;
    ///		    undefined = false;
    ///	}
    ///	
	/// It would also be nice to specify the set and get as c# style properties, 
	/// but unfortunately that cannot be done using abstract methods. 
	/// </summary>
	public class ExtType
	{
		/// <summary>
		/// Throws UndefinedValueException when read before any value was set.
		/// </summary>
		protected void access() {
			if( undefined ) {
				throw new UndefinedValueException( "Tried to access undefined variable" );
			}
		}

		/// <summary> Returns true if the value has not been defined. </summary>
		public bool isUndefined() {
			return undefined;
		}

		/// <summary>
		/// Sets the value to be undefined.
		/// </summary>
		public void undefine() {
			undefined = true;
		}

		protected ExtType() {
			undefined = true;
		}

		protected ExtType( bool undefined ) {
			this.undefined = undefined;
		}
		/// <summary>
		/// Starts true, so a value is undefined until a subclass's set clears the flag.
		/// </summary>
		protected bool undefined = true;
	}
}
