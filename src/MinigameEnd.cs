using UnityEngine;

public delegate void MinigameEnd(GameObject house, MinigameType type);
