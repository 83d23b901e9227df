/*
 * Lays out equal-sized cells in a grid for a scrolling content area: it works out the content
 * size, the centre of the cell at each index, and which cells fall inside a viewport. Only the
 * fixed-column-count layout computes anything; other modes return zero, -1 or an empty list. Call
 * resetContentSize first, because it stores size, and positionAtIndex and findVisibleCells measure
 * from that size and a pivot. constraintCount must be positive, since it is used as an integer
 * divisor.
 */
using UnityEngine;
using System.Collections.Generic;
using UI = UnityEngine.UI;

namespace PELVABEX{
	public sealed class Grid
	{
			public Vector2 cellSize;
			public Vector2 spacing;
			public RectOffset edge;

			public int total;
			public int constraintCount;

			private UI.GridLayoutGroup.Constraint _constraint;
			/// <summary>
			/// Flexible is stored as FixedColumnCount, so assigning it gives the fixed-column
			/// layout.
			/// </summary>
			public UI.GridLayoutGroup.Constraint constraint{
				set{
					if (UI.GridLayoutGroup.Constraint.Flexible == value) {
						_constraint = UI.GridLayoutGroup.Constraint.FixedColumnCount;
					} else {
						_constraint = value;
					}
				}
				get{return _constraint;}
			}
			private Vector2 size;


			/// <summary>
			/// The result is never smaller than the viewport on either axis, so the content always
			/// fills the view.
			/// </summary>
			public Vector2 resetContentSize(Vector2 viewPointSize){

				switch (constraint) {
				case UI.GridLayoutGroup.Constraint.FixedColumnCount:{
					int col = constraintCount;
					// This is ceiling division, so a partial last row still counts: total 7 with 3
					// columns gives 2 + 1 = 3 rows.
					int row = (total / col) + (total % col > 0 ? 1 : 0);
					size = calculateSize (row, col);
					break;
				}
				case UI.GridLayoutGroup.Constraint.FixedRowCount:{
					int row = constraintCount;
					int col = (total / row) + (total % row > 0 ? 1 : 0);
					size = calculateSize (row, col);
					break;
				}
				default:{
					size = Vector2.zero;
					break;
				}
				}
				size.x = Mathf.Max (viewPointSize.x, size.x);
				size.y = Mathf.Max (viewPointSize.y, size.y);

				return size;
			}
			/// <summary>
			/// Spacing only falls between cells, hence count minus one; for 3 columns of 100 with
			/// spacing 5 and edges 10 and 10 the width is 10 + 20 + 300 = 330.
			/// </summary>
			private Vector2 calculateSize(int row, int col){
				Vector2 size = Vector2.zero;

				size.x += spacing.x * (col - 1);
				size.x += edge.left + edge.right;
				size.x += cellSize.x * col;

				size.y += spacing.y * (row - 1);
				size.y += edge.top + edge.bottom;
				size.y += cellSize.y * row;

				return size;
			}

			public void transIndexToRowAndCol(int index, out int row, out int col){
				row = col = 0;
				switch (constraint) {
				case UI.GridLayoutGroup.Constraint.FixedColumnCount:{
					row = index / constraintCount;
					col = index % constraintCount;
					break;
				}
				case UI.GridLayoutGroup.Constraint.FixedRowCount:{

					break;
				}
				default:{
					break;
				}
				}
			}

			/// <summary>
			/// Returns a cell's centre relative to the content pivot, using the size stored by the
			/// last resetContentSize call.
			/// </summary>
			public Vector3 positionAtIndex(int index, Vector2 pivor){
				Vector3 position = Vector3.zero;
				switch (constraint) {
				case UI.GridLayoutGroup.Constraint.FixedColumnCount:{
					int row = index / constraintCount;
					int col = index % constraintCount;

					// This starts at the content's top-left corner: with pivot (0.5, 0.5) and size
					// (330, 400) it is (-165, 200).
					position = new Vector3 (-1.0f * size.x * pivor.x, size.y * (1f - pivor.y), 0.0f);
					// For column 2 with edge.left 10, cell width 100 and spacing 5 this adds 10 +
					// 250 + 10 = 270, the centre of the third column.
					position.x += edge.left + (2 * col + 1) * cellSize.x * 0.5f + spacing.x * col ;
					position.y -= edge.top + (2 * row + 1) * cellSize.y * 0.5f + spacing.y * row;
					break;
				}
				case UI.GridLayoutGroup.Constraint.FixedRowCount:{

					break;
				}
				default:{
					break;
				}
				}

				return position;
			}
			/// <summary>
			/// Clamps the offset to zero or more after adding the edge, then floors it by the cell
			/// pitch; y 230 with edge.top 10 and pitch 105 gives row 2.
			/// </summary>
			public int theIndexOfOffset(Vector3 contentOffset, Vector2 viewPoint, Vector2 piv){
				int index = -1;
				switch (constraint) {
				case UI.GridLayoutGroup.Constraint.FixedColumnCount:{
					float offsety = Mathf.Abs(Mathf.Max (0f, contentOffset.y + edge.top));
					int row = (int)(offsety / (cellSize.y + spacing.y));

					float offsetx = Mathf.Abs(Mathf.Max (0f, contentOffset.x + edge.left));
					int col = (int)(offsetx / (cellSize.x + spacing.x));

					index = row * constraintCount + col;

					break;
				}
				case UI.GridLayoutGroup.Constraint.FixedRowCount:{

					break;
				}
				default:{
					break;
				}
				}

				return index;
			}

			public List<CellInfo> findVisibleCells(Vector3 contentOffset, Vector2 viewPoint, Vector2 pivor){
				List<CellInfo> visibleCells = new List<CellInfo> ();
				switch (constraint) {
				case UI.GridLayoutGroup.Constraint.FixedColumnCount:{
					int colCount = constraintCount;

					float offsety = Mathf.Abs(Mathf.Max (0f, contentOffset.y + edge.top));
					// bot is the content y of the viewport's lower edge.
					float bot = offsety + viewPoint.y;
					if(bot > size.y){
						// If the viewport runs past the content's end, the top is pulled back by
						// the overshoot, as if the view were pinned to the bottom.
						offsety -= (bot - size.y);
					}
					float heightWithSpaceing = (cellSize.y + spacing.y);
					int topRow = (int)(offsety / heightWithSpaceing);
					// Rows topRow to bottomRow are both included: offset 0, view height 300 and
					// pitch 105 give rows 0 to 2.
					int bottomRow = (int)(bot / heightWithSpaceing);

					for(int row = topRow; row <= bottomRow; row ++){
						for(int col = 0; col < colCount; col++){
							int index = row * colCount + col;
							// This break only leaves the column loop, but every later row has
							// higher indices, so those rows add nothing either.
							if(index >= total){
								break;
							}
							Vector3 position = new Vector3 (-1.0f * size.x * pivor.x, size.y * (1f - pivor.y), 0.0f);
							position.x += edge.left + (2 * col + 1) * cellSize.x * 0.5f + spacing.x * col ;
							position.y -= edge.top + (2 * row + 1) * cellSize.y * 0.5f + spacing.y * row;

							visibleCells.Add(new CellInfo(index, position));
						}
					}

					break;
				}
				case UI.GridLayoutGroup.Constraint.FixedRowCount:{

					break;
				}
				default:{
					break;
				}
				}

				return visibleCells;
			}
	}
}
