/*
 * Holds a level and an enemies-killed count as BeardyInt fields.
 */
using UnityEngine;

public class ChestLevel : MonoBehaviour 
{
    public BeardyInt level;
    public BeardyInt enemiesKilled;
}
