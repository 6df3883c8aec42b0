using UnityEngine;

public class ChestLevel : MonoBehaviour 
{
    public MelneroInt level;
    public MelneroInt enemiesKilled;
}
