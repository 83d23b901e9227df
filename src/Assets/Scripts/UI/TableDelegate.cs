// The host of a TableView: gives its rows, their heights and their cells.
using PELVABEX;

public interface TableDelegate
{
	int numberOfCells(TableView view);
	float heightOfCellAtRow(TableView view, int row);
	TableCell tableCellAtRow(TableView view, int row);
}
