/*
 * Visitor that runs an effect on an element with an ArrayList context.
 */
using System.Collections;
using UnityEngine;

public interface IVisitor
{
	void executeEffect(IElement e, ArrayList context);
}
