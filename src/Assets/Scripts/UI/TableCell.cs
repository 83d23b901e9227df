/*
 * An empty MonoBehaviour used as the cell type the table view recycles.
 */
using UnityEngine;

public class TableCell : MonoBehaviour
{
}
