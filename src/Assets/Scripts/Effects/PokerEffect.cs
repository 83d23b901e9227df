/*
 * Declares an effect type with no members of its own, so all its behaviour comes from Effect.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class PokerEffect : Effect
{
}
