/*
 * Switches this object's Animator between two states, playing "Stunned" at start and then
 * alternating "Hit" and "Stunned" every three seconds; with no Animator present, nothing plays and
 * Update returns at once.
 */
using UnityEngine;

public class TestHero : MonoBehaviour
{
    Animator ourAnimator;
    int animCount;
    float timeCount;

    void Start()
    {
        ourAnimator = GetComponent<Animator>();
        if (ourAnimator != null)
        {
            TestAnimate();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(ourAnimator == null)
        {
            return;
        }

        timeCount += Time.deltaTime;

        if (timeCount > 3)
        {
            TestAnimate();
        }
    }

    void TestAnimate()
    {
        if(animCount == 0)
        {
            ourAnimator.Play("Stunned");
            animCount++;
        }
        else
        {
            ourAnimator.Play("Hit");
            animCount = 0;
        }

        timeCount = 0;
    }
}
