/*
 * Table properties: OnPush copies the column, row and padding values onto the target Table, whose
 * setters re-lay out the table, and OnPull reads them back.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
	
	
	internal class TableProperties : ContainerProperties
	{
		
		public int Colums = 2;
		public int Rows = 4;
		public int Padding = 2;
		
		public Table Table
		{
			get { return Target as Table; }
		}
		
		protected override void OnPush ()
		{
			base.OnPush ();
			
			Table.Colums = Colums;
			Table.Rows = Rows;
			Table.Padding = Padding;
		}
		
		protected override void OnPull ()
		{
			base.OnPull ();
			
			Colums = Table.Colums;
			Rows = Table.Rows;
			Padding = Table.Padding;
		}
	}
}
