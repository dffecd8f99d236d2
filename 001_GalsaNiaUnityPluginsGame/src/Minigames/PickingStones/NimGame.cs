using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.Minigames.PickingStones
{
	class NimGame
	{
		/// <summary>
		/// Each entry is how many stones are left in that row.
		/// </summary>
		public List<int> _rows; //contains the size of each row
		private int _turns;
		/// <summary>
		/// A value of -1 means nothing has been taken yet this turn; otherwise every take in the
		/// same turn must use this row.
		/// </summary>
		private int _currentRow = -1;
		
		public int RowCount
		{
			get
			{
				if(_rows == null) return 0;
				return _rows.Count;
			}
		}

		public int TurnCount
		{
			get
			{
				return _turns;
			}
		}
		
		internal bool CanTake(int row, int count)
		{
			//make sure you take it out of the same row
			if(_currentRow == -1 || _currentRow == row)
			{
				//you can take as many as you want, as long as that row holds your count
				if ( count > 0 ) return _rows[row] >= count;
			}
			
			return false;
		}
		
		internal bool Take(int row, int count)
		{
			if(CanTake(row, count))
			{
				_currentRow = row;
				this._rows[row] -= count;
				return true;
			}
			
			return false;
		}

		internal int GetRow(int p)
		{
			return _rows[p];
		}

		internal void NewGame(int numRows)
		{
			_turns = 0;
			_rows = new List<int>(numRows);
			//the default field size is always odd
			for ( int i = 0; i < numRows; i++ ) 
			{
				// Row i starts with 2i+1 stones, so 4 rows give 1, 3, 5 and 7.
				_rows.Add((i * 2) + 1);
			}
		}

		internal bool IsEmpty()
		{
			return _rows.Sum() == 0;
		}

		/// <summary>
		/// A turn is counted only after something was taken; an empty turn returns false.
		/// </summary>
		internal bool EndTurn()
		{
			if(_currentRow >= 0)
			{
				_currentRow = -1;
				_turns++;
				return true;
			}
			
			return false;
		}

		internal void PlayAiTurn()
		{
			var origin = new List<int>(_rows);
			int nimSum = CalculateNimSum(_rows);
			if(nimSum > 0)
			{
				//AI decides, it method works
				int smallestRow = _rows.Where( n => (n ^ nimSum) < n).First();
				ReduceTo(smallestRow, smallestRow ^ nimSum);
				
				// When no row above 1 is left, the normal-play move is wrong for misère play, so
				// the AI reverts and uses the endgame rule.
				if(_rows.Where(n => n > 1).Count() == 0)
				{
					//Buggy Ai, missedd out a winning state. lets try this again
					_rows = origin;
					
					int rowCount = _rows.Where(n => n > 0).Count();
					if(rowCount % 2 == 1)
					{
						//numer of rows is odd and we have all 1's, take 1.
						var target = _rows.Max();
						ReduceTo(target, target > 1 ? 1 : 0);
					}
					else
					{
						//take all stones from biggest pile
						ReduceTo(_rows.Max(), 0);
					}
				}
			}
			else
			{
				//api doesnt say anything about next move, take one stone from the biggest pile
				ReduceBy(_rows.Max(), 1);
			}
			EndTurn();
		}
		
		private void ReduceBy(int from, int delta)
		{
			// IndexOf returns the first row with this size, so rows of equal size are picked in
			// index order.
			int rowIndex = _rows.IndexOf(from);
			Take(rowIndex, delta);
		}
		
		private void ReduceTo(int from, int target)
		{
			int rowIndex = _rows.IndexOf(from);
			Take(rowIndex, from - target);
		}
		
		private int CalculateNimSum( IEnumerable<int> rows )
		{
			int nimSum = 0;
			foreach ( int num in rows )
			{
				nimSum = nimSum ^ num;
			}
			
			return nimSum;
		}
	}
}
