/*
 * Drives a horizontal fill bar by moving the right edge (offsetMax.x) of the bar RectTransform: 0
 * leaves the bar at full width, and minus the container width empties it. SetSize either jumps
 * straight to the new fill or stores a target that Update eases toward through ChangeSize each
 * frame. SetSizeWithOverflow and its coroutine instead run one or more full-then-empty cycles
 * before settling on the final value. currentPercentage is kept in step with size changes so
 * OnDimensionsChange can re-apply the same fill after the screen dimensions change, and particles
 * are spawned on animated changes and cleared on immediate ones.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBar : MonoBehaviour
{
    public RectTransform bar;
    public RectTransform container;
    public float minWidth;
    public TextMeshProUGUI text;
    public string textPrefix;
    public float secondsToHoldFullBar = .8f;
    public int maxTimesToFillBar = 5;
    public GameObject particlesContainer;
    public GameObject particlesPrefab;
    public GameObject levelUpParticlesContainer;
    public GameObject levelUpParticlesPrefab;
    public AudioSource fullBarSound;

    /// <summary>
    /// Measured once by GetInitialBarWidth; it stays 0 until a non-zero width is read, so later
    /// calls try again.
    /// </summary>
    float initialBarWidth;
    /// <summary>
    /// Set by animated size calls; while true, Update calls ChangeSize every frame until the bar
    /// reaches targetPercentage.
    /// </summary>
    bool doChangeSize = false;
    GameObject particles;
    int numTimesToFillBar;
    /// <summary>
    /// Fill fraction last applied, from 0 to 1, which OnDimensionsChange re-applies against the new
    /// layout.
    /// </summary>
    float currentPercentage;

    /// <summary>
    /// Filled fraction that ChangeSize eases the bar toward.
    /// </summary>
    float targetPercentage;

    private void Start()
    {
        GetInitialBarWidth();

		// Registering lets the bar redraw at its current fill when the screen dimensions change.
		RotationDetection.Instance.RegisterCallback(OnDimensionsChange, true);
    }

    private void OnDestroy()
    {
        // The detector instance may already be gone during teardown, so it is checked before
        // deregistering.
        if (RotationDetection.Instance != null)
        {
            RotationDetection.Instance.DeregisterCallback(OnDimensionsChange);
        }
    }

    void Update()
    {
        if (doChangeSize)
        {
            ChangeSize();
        }
    }

    private void OnDimensionsChange()
    {
        // Recomputes the offset from the stored fraction, e.g. a fill of 0.5 in a container that
        // widened from 400 to 600 moves offset.x from -200 to -300.
        DoSetSizePercentage(currentPercentage);
    }

    private void GetInitialBarWidth()
    {
        if (initialBarWidth != 0)
        {
            return;
        }

        // Caches the container width when there is a container, otherwise the bar's own width, and
        // treats the bar as full.
        if (bar.rect.width >= 0)
        {
            if (container == null)
            {
                initialBarWidth = bar.rect.width;
            }
            else
            {
                initialBarWidth = container.rect.width;
            }

            currentPercentage = 1;
        }
    }

    private float ContainerSize()
    {
        if (container != null)
        {
            return container.rect.width;
        }
        
        // Without a container, the cached width is used as the container size.
        GetInitialBarWidth();
        return initialBarWidth;
    }

    public void Reset()
    {
        float containerSize = ContainerSize();
        // With no measured width there is nothing to scale against, so the bar is left as it is.
        if (containerSize <= 0)
        {
            return;
        }

        Vector2 offset = bar.offsetMax;
        offset.x = -(minWidth + containerSize);
        bar.offsetMax = offset;

        currentPercentage = 0;

        targetPercentage = 0;
        // With a container, this overwrites the offset set above with minus the container width;
        // the bar ends hidden and any running animation is stopped.
        DoSetSizePercentage(0);
        doChangeSize = false;
        bar.gameObject.SetActive(false);
    }

    public void ChangeSize()
    {
        Vector2 offset = bar.offsetMax;
        float oldOffset = offset.x;
        // Target offset is (target - 1) × width, e.g. a target of 0.25 on a 400 wide container
        // gives -300. The width is read every frame, so a resize during an animation shifts the
        // target.
        float newOffset = (targetPercentage - 1) * ContainerSize();

        float amountToMove = Mathf.Abs(newOffset - oldOffset);
        // Moves a quarter of the remaining gap per frame, but at least 1 unit, so the motion slows
        // near the end and still finishes: from -400 toward -100 the steps are 75, then 56.25, and
        // so on.
        amountToMove /= 4;
        if (amountToMove < 1)
        {
            amountToMove = 1;
        }

        if (newOffset > oldOffset)
        {
            oldOffset += amountToMove;

            // Snapping instead of overshooting lets the equality check below end the animation.
            if (oldOffset >= newOffset)
            {
                oldOffset = newOffset;
            }
        }
        else if (newOffset < oldOffset)
        {

            oldOffset -= amountToMove;

            if (oldOffset <= newOffset)
            {
                oldOffset = newOffset;
            }
        }

        DoSetSize(oldOffset);

        // Exact equality is reached because both branches snap to newOffset.
        if (oldOffset == newOffset)
        {
            doChangeSize = false;
        }
    }

    public void SetSize(IdleNumber size, IdleNumber max, bool immediate)
    {
        GetInitialBarWidth();
        // Here percentage is the empty fraction: size 30 of max 120 gives 0.75, so on a 400 wide
        // container newSize is -300, leaving a quarter of the bar filled.
        float percentage = Mathf.Clamp01((float)(1 - (size / max)));
        float containerSize = ContainerSize();
        float newSize = -(containerSize * percentage);

        if (immediate)
        {
            DoSetSize(newSize);
			// Immediate updates clear any particles left from earlier animated changes.
			RemoveParticles();
        }
        else
        {
            CreateParticles();
            // The animated path stores the filled fraction (0.25 in the example above), which
            // ChangeSize converts back into an offset.
            targetPercentage = Mathf.Clamp01((float)(size / max));
            doChangeSize = true;
        }

        SetText(size);
    }

    public void SetSizeWithOverflow(IdleNumber size, IdleNumber max, bool immediate, bool showMax, int numTimesToFillBar)
    {
        // Caps the number of full-bar cycles at maxTimesToFillBar.
        if (numTimesToFillBar > maxTimesToFillBar)
        {
            numTimesToFillBar = maxTimesToFillBar;
        }

        GetInitialBarWidth();
        float newSize = 0;

        if (immediate)
        {
            // An offset of 0 is a full bar.
            DoSetSize(newSize);
            RemoveParticles();
        }
        else
        {
            CreateParticles();
            targetPercentage = 1;
            doChangeSize = true;
        }

        if (fullBarSound != null)
        {
            fullBarSound.Play();
        }
        text.text = (Localisation.LocString("XP_BAR_LEVEL_UP"));
        CreateLevelUpParticles();
        // The argument hands the coroutine the count already reduced by one. With 2 levels gained,
        // this call fills the bar and the coroutine gets 1 and calls back here. That second fill
        // hands 0 on, and after its hold the real progress is shown. A count of 0 or less still
        // gives one fill.
        StartCoroutine(DelayedSetSize(size, max, immediate, showMax, numTimesToFillBar = numTimesToFillBar - 1));
    }

    private IEnumerator DelayedSetSize(IdleNumber size, IdleNumber max, bool immediate, bool showMax, int numTimesToFillBar)
    {
        // The bar stays full, or keeps animating toward full, for this long before it is emptied.
        yield return new WaitForSeconds(secondsToHoldFullBar);
        DoSetSizePercentage(0);

        if (numTimesToFillBar > 0)
        {
            SetSizeWithOverflow(size, max, immediate, showMax, numTimesToFillBar);
        }

        // The final SetSize waits one fixed-update step after the bar has been emptied.
        yield return new WaitForFixedUpdate();

        if (numTimesToFillBar <= 0)
        {
            // Ends the cycle with the actual fraction and the value / max text, which replaces the
            // level-up text.
            SetSize(size, max, immediate, showMax);
        }
    }

    public void SetSize(IdleNumber size, IdleNumber max, bool immediate, bool showMax)
    {
        GetInitialBarWidth();
        // Unlike the three-argument overload, this one works with the filled fraction directly.
        float newPercentage = Mathf.Clamp01((float)(size / max));

        if (immediate)
        {
            DoSetSizePercentage(newPercentage);
			RemoveParticles();
        }
        else
        {
            CreateParticles();
            targetPercentage = newPercentage;
            doChangeSize = true;
        }

        if (showMax)
        {
            SetText(size, max);
        }
        else
        {
            SetText(size);
        }
    }

    void DoSetSize(float newSize)
    {
        Vector2 offset = bar.offsetMax;
        offset.x = newSize;
        bar.offsetMax = offset;
        // Converts the offset back into a fraction: -300 on a 400 wide container gives 0.25.
        currentPercentage = (newSize / ContainerSize()) + 1;

        float size = initialBarWidth;
        if (container != null)
        {
            size = container.rect.width;
        }

        // The bar object is disabled once the offset reaches the full negative width, that is, at
        // zero fill.
        if (newSize <= -size)
        {
            bar.gameObject.SetActive(false);
        }
        else
        {
            bar.gameObject.SetActive(true);
        }
    }

    private void DoSetSizePercentage(float percentage)
    {
        Vector2 offset = bar.offsetMax;
        // Without a container, the offset is left untouched; only the stored fraction and the
        // active state change.
        if (container != null)
        {
            offset.x = ((percentage - 1) * container.rect.width);
        }
        bar.offsetMax = offset;
        currentPercentage = percentage;

        if (percentage <= 0)
        {
            bar.gameObject.SetActive(false);
        }
        else
        {
            bar.gameObject.SetActive(true);
        }
    }

    void PositionBar()
    {
        // Widens the bar leftwards by minWidth through its left edge; does nothing when minWidth
        // is zero or negative.
        if (minWidth <= 0)
        {
            return;
        }

        Vector2 offset = bar.offsetMin;
        offset.x -= minWidth;
        bar.offsetMin = offset;
    }

    void SetText(IdleNumber number)
    {
        if (text == null)
        {
            return;
        }

        string newText = string.Empty;
        if (textPrefix != null)
        {
            newText += textPrefix;
        }
        // IdleNumber's own string conversion decides the format here, while the two-number
        // overload uses rounded short strings.
        newText += number;
        text.text = newText;
    }

    void SetText(IdleNumber number, IdleNumber total)
    {
        if (text == null)
        {
            return;
        }

        string newText = string.Empty;
        if (textPrefix != null)
        {
            newText += textPrefix;
        }
        newText += number.ToRoundedShortString();
        newText += " / " + total.ToRoundedShortString();
        text.text = newText;
    }

	private void CreateParticles()
	{
        if (particlesContainer == null || particlesPrefab == null)
        {
            return;
        }

		GameObject particlesGameObject = Instantiate(particlesPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        particlesGameObject.name = "xpsparks";
        RectTransform particlesRT = particlesGameObject.GetComponent<RectTransform>();

        // Only objects that have a RectTransform are kept; any others are destroyed right away.
        if (particlesRT == null)
        {
            Pooler.DestroyUnpooled(particlesGameObject);
            return;
        }

        // Parented under the container, then placed at its anchor with unit scale so the spawn
        // transform does not carry over.
        particlesGameObject.transform.SetParent(particlesContainer.transform);
        particlesRT.anchoredPosition3D = Vector3.zero;
        particlesRT.localScale = Vector3.one;
	}

    private void CreateLevelUpParticles()
    {
        if (levelUpParticlesContainer == null || levelUpParticlesPrefab == null)
        {
            return;
        }

        GameObject particlesGameObject = Instantiate(levelUpParticlesPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        particlesGameObject.name = "levelupparticle";
        RectTransform particlesRT = particlesGameObject.GetComponent<RectTransform>();

        if (particlesRT == null)
        {
            Pooler.DestroyUnpooled(particlesGameObject);
            return;
        }

        particlesGameObject.transform.SetParent(levelUpParticlesContainer.transform);
        particlesRT.anchoredPosition3D = Vector3.zero;
        particlesRT.localScale = Vector3.one;
    }

    public void RemoveParticles()
    {
        if (particlesContainer != null)
        {
            // Destroys every object carrying a ParticleSystem under the container, including
            // sparks still playing from earlier animated changes.
            ParticleSystem[] particleSystems = particlesContainer.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem p in particleSystems)
            {
                Destroy(p.gameObject);
            }
        }

        if (levelUpParticlesContainer != null)
        {
            // Level-up particles are cleared the same way.
            ParticleSystem[] particleSystems = levelUpParticlesContainer.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem p in particleSystems)
            {
                Destroy(p.gameObject);
            }
        }
    }
}
