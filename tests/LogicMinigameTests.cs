using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Each gate's rule, tested on the gates themselves: LogicMinigame rerolls every gate but the root
// within its family and cannot run a root that lights with no leaf on (NOR), so the logic game in a
// level (LevelTests) covers the tree, the pattern, the limit and the label, and this covers the rules.
// The gates are linked as LogicMinigame.setupNode links them: childs below, parents above.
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
}
