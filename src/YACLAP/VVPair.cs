using System;
using System.Collections;

namespace YACLAP
{
	/// <summary>
	/// Represents a single key/value argument as parsed from the
	/// command line.
	/// </summary>
	public class VVPair : System.IDisposable
	{
		/// <summary>
		/// Basic contructor.
		/// </summary>
		internal VVPair()
		{
		}

		/// <summary>
		/// Constructor used to initialize variable and value at once
		/// </summary>
		/// <param name="variable"></param>
		/// <param name="value"></param>
		internal VVPair(string variable, string value) : this()
		{
			this._variable = variable;
			this._value = value;
		}

    	string _variable = string.Empty;
		string _value = string.Empty;

		/// <summary>
		/// Gets the variable/argument name.
		/// </summary>
		public string Variable
		{
			get {
				return this._variable;
			}
		}

		/// <summary>
		/// Gets/Sets the value of the variable/argument.
		/// </summary>
		public string Value
		{
			get {
				return this._value;
			}
			set {
				this._value = value;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}

	/// <summary>
	/// A collection of <see cref="VVPair"/>s.
	/// </summary>
	class VVPairs : System.Collections.CollectionBase, System.IDisposable
	{
		/// <summary>
		/// Basic constructor.
		/// </summary>
		internal VVPairs()
		{
		}

		/// <summary>
		/// Adds a key/value pair to the collection.
		/// </summary>
		/// <param name="variable">Key of pair</param>
		/// <param name="value">Value of pair.</param>
		/// <remarks>If a similar key value pair exists it is overwriten</remarks>
		public void Add(string variable, string value)
		{				
			// A duplicate name updates the existing pair, so the last occurrence wins and the
			// original position is kept.
			foreach (VVPair pair in List) {
				if (pair.Variable == variable) { 
					// if variable already exist it is overloaded
					pair.Value = value;
					return;
				}
			}
			VVPair argPair = new VVPair(variable, value);
			List.Add(argPair);
		}

		/// <summary>
		/// Indexer that allows a caller to look up a value based on its key name.
		/// </summary>
		public VVPair this[string variable]
		{
			get {
				foreach (VVPair pair in List) {
					if (pair.Variable == variable) {
						return pair;
					} 
				} // foreach (YACLAP.VVPair pair in List)

  				// if the variable requested is not found, an "empty" pair
				// is returned to avoid returning null.  You can check for non 
		    	// existnace calling YACLAP.ArgParser.Exists(string variable)
				return new VVPair();
			}
		}

		/// <summary>
		/// Indexer that allows a caller to look up a value based on its index.
		/// </summary>
		public VVPair this[int index]
		{
			get {
				return (YACLAP.VVPair) List[index];
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			foreach(VVPair pair in List) {
				pair.Dispose();
			}
			List.Clear();
		}

		#endregion
	}
}
