/*
 * Visitor-pattern element that accepts a visitor with either an ArrayList context or a Card.
 */
using System.Collections;
using UnityEngine;

public interface IElement
{
	void accept(IVisitor visitor, ArrayList context);
	void accept(IVisitor visitor, Card item);
}
