/*
 * Spawns particle prefabs at named socket transforms and fires wing Animator triggers, driven by
 * string arguments that follow the animation event format parsed in SpawnParticles. Start builds
 * the socket lookup once, so SpawnParticles can only find sockets that were children when Start
 * ran.
 */
using UnityEngine;
using System.Collections.Generic;

public class BeastAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_particlePrefabs = null;

    [SerializeField]
    private Animator m_leftWing = null;

    [SerializeField]
    private Animator m_rightWing = null;

    /// <summary>
    /// Maps a child's name to its transform for every descendant tagged AnimEventSocket, including
    /// this object itself if tagged; it stays null until Start runs.
    /// </summary>
    private Dictionary<string, Transform> m_sockets = null;

    private void Start()
    {
        m_sockets = new Dictionary<string, Transform>();

        Transform[] children = GetComponentsInChildren<Transform>();
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i].CompareTag("AnimEventSocket"))
            {
                // Dictionary.Add throws if two tagged children share a name, so socket names must
                // be unique under this object.
                m_sockets.Add(children[i].name, children[i]);
            }
        }
    }

    public void SetPendingHitAnimation(int hitAnimation)
    {
    }

    private void SpawnParticles(string data)
    {
        // Parse the data from the animation event
        string[] dataSplit = data.Split('.');
        int index = int.Parse(dataSplit[0]);
        // The space letter is matched case-insensitively, so "w" and "W" both select world
        // placement.
        bool inWorld = dataSplit[1].ToUpper() == "W";
        bool attachToSocketLocal = dataSplit[1].ToUpper() == "L";
        bool attachToSocketWorld = dataSplit[1].ToUpper() == "S";
        string attachPoint = dataSplit[2];

        if (index >= 0 && index < m_particlePrefabs.Length && m_particlePrefabs[index] != null)
        {
            if (m_sockets.ContainsKey(attachPoint))
            {
                Transform attachTransform = m_sockets[attachPoint];
                if (attachTransform != null)
                {
                    GameObject instance = Instantiate(m_particlePrefabs[index]);
                    // W places the instance at the socket without parenting it, so it stays where
                    // it spawned; L parents it but uses this object's rotation; S parents it and
                    // takes the socket's own rotation.
                    if (inWorld)
                    {
                        instance.transform.rotation = transform.rotation;
                        instance.transform.position = attachTransform.position;
                    }
                    else if (attachToSocketLocal)
                    {
                        instance.transform.SetParent(attachTransform);
                        instance.transform.rotation = transform.rotation;
                        instance.transform.position = attachTransform.position;
                    }
                    else if (attachToSocketWorld)
                    {
                        instance.transform.SetParent(attachTransform);
                        instance.transform.rotation = attachTransform.rotation;
                        instance.transform.position = attachTransform.position;
                    }
                    else
                    {
                        Debug.LogWarning("Unknown space in the anim event: " + data);
                    }
                }
                else
                {
                    Debug.LogWarning("Failed to look up the transform for attach point " + attachPoint);
                }
            }
            else
            {
                Debug.LogWarning("No such animation event socket: " + attachPoint);
            }
        }
        else
        {
            Debug.LogWarning("Invalid particle prefab index: " + index);
        }
    }

    /// <summary>
    /// The action string is passed straight to SetTrigger as a trigger name; an unassigned wing
    /// animator makes the call do nothing.
    /// </summary>
    public void LeftWing(string action)
    {
        if (m_leftWing != null)
        {
            m_leftWing.SetTrigger(action);
        }
    }

    public void RightWing(string action)
    {
        if (m_rightWing != null)
        {
            m_rightWing.SetTrigger(action);
        }
    }
}
