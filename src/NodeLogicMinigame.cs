using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A node of the logic minigame's tree: a leaf is an input the player switches, any other node is a
/// gate lit from its childs (the nodes below it) by its rule. The root sits on top.
/// </summary>
public class NodeLogicMinigame : MonoBehaviour
{
	/// <summary>
	/// Rule of a gate; a leaf has none. LogicMinigame rerolls it within its family (AND/OR or
	/// NAND/NOR) for every gate but the root.
	/// </summary>
	public RuleLogicMinigameType ruleType;

	/// <summary>
	/// The gates this node feeds; filled by LogicMinigame from the hierarchy.
	/// </summary>
	[NonSerialized]
	public List<NodeLogicMinigame> parents = new List<NodeLogicMinigame>();

	/// <summary>
	/// The inputs of this gate, empty for a leaf; filled by LogicMinigame from the hierarchy.
	/// </summary>
	[NonSerialized]
	public List<NodeLogicMinigame> childs = new List<NodeLogicMinigame>();

	/// <summary>
	/// Whether the node is on: set by the player for a leaf, computed by calculateChangesToRoot for a
	/// gate.
	/// </summary>
	public bool IsEnabled { get; set; }

	/// <summary>
	/// Recomputes every gate above this node, each from its childs by its rule, up to the root.
	/// Every gate is recomputed even when it did not change, so a reset that turned all nodes off
	/// lights the NAND and NOR gates again.
	/// </summary>
	public void calculateChangesToRoot()
	{
		foreach(NodeLogicMinigame parent in parents)
		{
			parent.IsEnabled = applyRule(parent.ruleType, parent.childs.ConvertAll(child => child.IsEnabled));
			parent.calculateChangesToRoot();
		}
	}

	/// <summary>
	/// Shows the rule on the gate's label, its child named Text.
	/// </summary>
	public void updateTextToType()
	{
		Transform label = transform.Find("Text");
		if(label != null)
			label.GetComponent<Text>().text = ruleType.ToString();
	}

	/// <summary>
	/// The leaf pattern, in the order of leaves, that lights the root with the fewest leaves on, at
	/// least one; null if no pattern lights it. The nodes themselves are left as they are.
	/// </summary>
	public static List<bool> minimumCountForWin(List<NodeLogicMinigame> leaves, NodeLogicMinigame root)
	{
		// Patterns are bit masks over the leaves, tried by growing count of leaves on.
		for(int count = 1; count <= leaves.Count; count++)
		{
			for(int mask = 1; mask < (1 << leaves.Count); mask++)
			{
				if(bitCount(mask) != count)
					continue;

				var pattern = new List<bool>();
				for(int i = 0; i < leaves.Count; i++)
					pattern.Add((mask & (1 << i)) != 0);

				if(valueWithPattern(root, leaves, pattern))
					return pattern;
			}
		}
		return null;
	}

	static bool valueWithPattern(NodeLogicMinigame node, List<NodeLogicMinigame> leaves, List<bool> pattern)
	{
		int index = leaves.IndexOf(node);
		if(index >= 0)
			return pattern[index];
		return applyRule(node.ruleType, node.childs.ConvertAll(child => valueWithPattern(child, leaves, pattern)));
	}

	static bool applyRule(RuleLogicMinigameType rule, List<bool> inputs)
	{
		switch(rule)
		{
			case RuleLogicMinigameType.AND:
				return inputs.TrueForAll(input => input);
			case RuleLogicMinigameType.OR:
				return inputs.Exists(input => input);
			case RuleLogicMinigameType.NAND:
				return !inputs.TrueForAll(input => input);
			default:
				return !inputs.Exists(input => input);
		}
	}

	static int bitCount(int mask)
	{
		int count = 0;
		for(; mask != 0; mask >>= 1)
			count += mask & 1;
		return count;
	}
}
