/*
 * A logic-gate puzzle in which the player toggles leaf nodes until the root node becomes enabled.
 * At setup the node hierarchy under root is walked once into lists of all nodes, inner rule nodes
 * and leaves. Each reset turns every node off, then rerolls each rule node's gate type until
 * NodeLogicMinigame.minimumCountForWin returns a winning leaf selection. The number of chosen
 * leaves in that selection caps how many leaves may be on at once, and the label shows how many
 * toggles remain under that cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Managers;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HackmeGameUtils;

public class LogicMinigame : Minigame 
{
	public GameObject root;
	public GameObject lastCountLabel;

	List<NodeLogicMinigame> ruleNodes = new List<NodeLogicMinigame>();
	List<NodeLogicMinigame> allNodes = new List<NodeLogicMinigame>();
	List<NodeLogicMinigame> leafNodes = new List<NodeLogicMinigame>();

	int currentCountSelected = 0;
	int minCountEnableForWin = 8;
	
	public List<bool> currentWinVariant;

	void Start()
	{
		setup();
	}
	
	/// <summary>
	/// setupNode runs before base.setup because base.setup may call resetGame for an already
	/// assigned house, and resetGame needs the node lists filled.
	/// </summary>
	protected override void setup()
	{
		setupNode(root);

		if(minimumTime == 0)
			minimumTime = 15;
		
		type = MinigameType.Logic;
		
		base.setup();
	}
	
	public override void resetGame (GameObject house)
	{
		base.resetGame(house);
		
		if(!isSetuped)
			return;

		foreach(NodeLogicMinigame n in allNodes)
			n.IsEnabled = false;
		
		currentCountSelected = 0;
		resetLogicNodes();
		updateLastCountLabel();
		
		// Each leaf calls calculateChangesToRoot so node states match the new gate types with
		// every leaf off.
		foreach(NodeLogicMinigame n in leafNodes)
			n.GetComponent<NodeLogicMinigame>().calculateChangesToRoot();
		
		// Of the games shown, only this one raises startMinigame, and only after the puzzle has
		// been rebuilt.
		if(startMinigame != null)
			startMinigame(house, type);
	}
	
	public void clickLeaf()
	{
		if(isPaused)
			return;
		
		didPlayed = true;

		// The clicked leaf is read from the event system's selected object, so this handler only
		// works on a button that carries a NodeLogicMinigame.
		NodeLogicMinigame node = EventSystem.current.currentSelectedGameObject.GetComponent<NodeLogicMinigame>();
		
		// Turning a leaf on is refused once the cap is reached, while turning one off always goes
		// through. With a cap of 3 and 3 leaves on, only off-toggles are accepted.
		if(!node.IsEnabled && currentCountSelected >= minCountEnableForWin)
			return;
		
		node.IsEnabled = !node.IsEnabled;
		node.calculateChangesToRoot();
		
		currentCountSelected = leafNodes.FindAll(obj => obj.IsEnabled).Count;
		updateLastCountLabel();

		if(root.GetComponent<NodeLogicMinigame>().IsEnabled)
			endGame(true);
	}
	
	private void resetLogicNodes()
	{
		float time = Time.realtimeSinceStartup;

		minCountEnableForWin = 0;
		// Repeats until a winning variant with at least one chosen leaf exists; a null result or
		// an all-false variant both retry. AND/OR nodes stay within AND/OR and NAND/NOR within
		// NAND/NOR, each choice at even odds.
		while(minCountEnableForWin <= 0)
		{
			foreach(NodeLogicMinigame node in ruleNodes)
			{
				int value = UnityEngine.Random.Range(0, 2);
				if(node.ruleType == RuleLogicMinigameType.AND || node.ruleType == RuleLogicMinigameType.OR)
				{
					node.ruleType = value == 0? RuleLogicMinigameType.AND : RuleLogicMinigameType.OR;
				}
				else
				{
					node.ruleType = value == 0? RuleLogicMinigameType.NAND : RuleLogicMinigameType.NOR;
				}
				node.updateTextToType();
			}
			
			currentWinVariant = NodeLogicMinigame.minimumCountForWin(leafNodes, root.GetComponent<NodeLogicMinigame>());
			if(currentWinVariant != null)
				minCountEnableForWin = currentWinVariant.FindAll(res => res).Count;
		}

		MonoBehaviour.print("Time for minimum count: " + (Time.realtimeSinceStartup - time).ToString("f6"));
	}
	
	private void updateLastCountLabel()
	{
		// A cap of 4 with 1 leaf on shows "x3".
		lastCountLabel.GetComponent<Text>().text = "x"+(minCountEnableForWin - currentCountSelected).ToString();
	}
	
	private void setupNode(GameObject nodeObject)
	{
		NodeLogicMinigame node = nodeObject.GetComponent<NodeLogicMinigame>();
		allNodes.Add(node);

		// Only direct children whose names contain "node", in any case, join the tree. Each child
		// records this node as a parent, so a node reached from two parents lists both.
		List<GameObject> children = Utils.childrenGameObjects(nodeObject).FindAll(obj => obj.name.ToLower().Contains("node"));
		foreach(GameObject obj in children)
		{
			obj.GetComponent<NodeLogicMinigame>().parents.Add(node);
		}
		
		node.childs = node.childs ?? new List<NodeLogicMinigame>();
		node.childs.AddRange(children.Select(obj => obj.GetComponent<NodeLogicMinigame>()).ToList());
		
		// Root is kept out of the rule nodes so its gate type is never rerolled, and childless
		// nodes become leaves.
		if(nodeObject != root && node.childs != null && node.childs.Count > 0)
		{
			ruleNodes.Add(node);
		}
		
		if(node.childs == null || node.childs.Count == 0)
		{
			leafNodes.Add(node);
		}
		
		foreach(GameObject go in children)
			setupNode(go);
	}
}
