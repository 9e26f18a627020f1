using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// LogicMinigame waits on Minigame's gaps (LevelManager, Level), so the gates are tested directly,
// built as LogicMinigame.setupNode links them: childs are the nodes below, parents the ones above.
public class LogicMinigameTests
{
    static NodeLogicMinigame node(string name, RuleLogicMinigameType rule, params NodeLogicMinigame[] above)
    {
        var go = new GameObject(name);
        if (above.Length > 0)
            go.transform.SetParent(above[0].transform);
        var n = go.AddComponent<NodeLogicMinigame>();
        n.ruleType = rule;
        foreach (var parent in above)
        {
            n.parents.Add(parent);
            parent.childs.Add(n);
        }
        return n;
    }

    static void switchTo(List<NodeLogicMinigame> leaves, params bool[] states)
    {
        for (int i = 0; i < leaves.Count; i++)
        {
            leaves[i].IsEnabled = states[i];
            leaves[i].calculateChangesToRoot();
        }
    }

    [Theory]
    [InlineData(RuleLogicMinigameType.AND, false, false, false, true, new[] { true, true })]
    [InlineData(RuleLogicMinigameType.OR, false, true, true, true, new[] { true, false })]
    [InlineData(RuleLogicMinigameType.NAND, true, true, true, false, new[] { true, false })]
    [InlineData(RuleLogicMinigameType.NOR, true, false, false, false, null)]
    public void GateLightsByItsRuleAndMinimumPatternIsTheFewestLeaves(RuleLogicMinigameType rule,
        bool offOff, bool onOff, bool offOn, bool onOn, bool[] minimum)
    {
        Engine.Reset();
        var root = node("root", rule);
        var leaves = new List<NodeLogicMinigame> { node("node1", rule, root), node("node2", rule, root) };

        switchTo(leaves, false, false);
        Assert.Equal(offOff, root.IsEnabled);
        switchTo(leaves, true, false);
        Assert.Equal(onOff, root.IsEnabled);
        switchTo(leaves, false, true);
        Assert.Equal(offOn, root.IsEnabled);
        switchTo(leaves, true, true);
        Assert.Equal(onOn, root.IsEnabled);

        // NOR lights only with every leaf off, and a win needs at least one leaf on.
        Assert.Equal(minimum, NodeLogicMinigame.minimumCountForWin(leaves, root)?.ToArray());
    }

    [Fact]
    public void TreeLightsItsRootWithTheMinimumPatternThroughSharedLeaves()
    {
        Engine.Reset();
        // root AND (or: a OR b) (nand: b NAND c), with b feeding both gates.
        var root = node("root", RuleLogicMinigameType.AND);
        var or = node("node_or", RuleLogicMinigameType.OR, root);
        var nand = node("node_nand", RuleLogicMinigameType.NAND, root);
        var a = node("node_a", RuleLogicMinigameType.AND, or);
        var b = node("node_b", RuleLogicMinigameType.AND, or, nand);
        var c = node("node_c", RuleLogicMinigameType.AND, nand);
        var leaves = new List<NodeLogicMinigame> { a, b, c };

        // All off, as LogicMinigame.resetGame leaves it: the NAND gate lights, the root does not.
        switchTo(leaves, false, false, false);
        Assert.True(nand.IsEnabled);
        Assert.False(root.IsEnabled);

        var pattern = NodeLogicMinigame.minimumCountForWin(leaves, root);
        Assert.Equal(new[] { true, false, false }, pattern);
        Assert.False(root.IsEnabled);

        switchTo(leaves, pattern.ToArray());
        Assert.True(root.IsEnabled);
        // b and c both on turn the NAND gate off, and with it the root, though b lights the OR gate.
        switchTo(leaves, false, true, true);
        Assert.True(or.IsEnabled);
        Assert.False(root.IsEnabled);
        switchTo(leaves, false, true, false);
        Assert.True(root.IsEnabled);
    }

    [Fact]
    public void GateShowsItsRuleOnItsTextChild()
    {
        Engine.Reset();
        var gate = node("node", RuleLogicMinigameType.NOR);
        var label = new GameObject("Text");
        label.transform.SetParent(gate.transform);
        var text = label.AddComponent<Text>();

        gate.updateTextToType();

        Assert.Equal("NOR", text.text);
    }
}
