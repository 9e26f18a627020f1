/*
 * Holds the virus's nine upgradable abilities, three each of invisibility, masking and rollback,
 * plus the invisibility tick count that Invisibility.progress adds to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Models
{
	[Serializable]
	public class Codes
	{
		public Invisibility invisibility_1 = new Invisibility();
		public Invisibility invisibility_2 = new Invisibility();
		public Invisibility invisibility_3 = new Invisibility();

		public Masking masking_1 = new Masking();
		public Masking masking_2 = new Masking();
		public Masking masking_3 = new Masking();
		public Rollback rollback_1 = new Rollback();
		public Rollback rollback_2 = new Rollback();
		public Rollback rollback_3 = new Rollback();

		public int countTicksInvisibility = 0;

		public string description()
		{
			var kvPair = new Dictionary<string, int>
			{
				{"invisibility_1", invisibility_1.currentLevel},
				{"invisibility_2", invisibility_2.currentLevel},
				{"invisibility_3", invisibility_3.currentLevel},

				{"masking_1", masking_1.currentLevel},
				{"masking_2", masking_2.currentLevel},
				{"masking_3", masking_3.currentLevel},

				{"rollback_1", rollback_1.currentLevel},
				{"rollback_2", rollback_2.currentLevel},
				{"rollback_3", rollback_3.currentLevel}
			};
			// Each entry becomes "name: level", and entries are joined by a semicolon and a
			// newline, for example "masking_1: 2;\nmasking_2: 0".
			return string.Join(";\n",kvPair.Select(x => x.Key + ": " + x.Value).ToArray());
		}


		/// <summary>
		/// Each get builds a new array over the same nine instances, so changes to the elements
		/// reach the fields but replacing array slots does not.
		/// </summary>
		public Ability[] allCodes
		{
			get
			{
				return new Ability[]
				{
					invisibility_1,
					invisibility_2,
					invisibility_3,
					masking_1,
					masking_2,
					masking_3,
					rollback_1,
					rollback_2,
					rollback_3,
				};
			}
		}
	}
}
