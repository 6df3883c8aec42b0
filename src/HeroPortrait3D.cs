using UnityEngine;

/// <summary>
/// Spawns a hero under spawnPoint, waits for its Wait state, then places heroCamera by the head
/// bone and aims it for lookTime seconds.
/// </summary>
public class HeroPortrait3D : MonoBehaviour {
  public GameObject spawnPoint;
  public Camera heroCamera;
  public Animator model;
  public Vector3 cameraOriginalPosition = Vector3.zero;
  public Quaternion cameraOriginalRotation = Quaternion.identity;
  public float lookTimer;
  public bool lookAtModel;

  private HeroData heroData;
  private System.Action onReady;
  private Transform modelHead;
  private Transform modelNeck;

  private float lookTime = 0.5f;
  private static DataManager dataManager = null;

  //------------
  void Update () {
    if (!lookAtModel) {
      return;
    }

    // After placement, the camera is re-aimed every frame for lookTime (0.5s) while the pose
    // settles.
    lookTimer -= Time.deltaTime;
    if (lookTimer <= 0.0f) {
      lookTimer = 0.0f;
      lookAtModel = false;
    }

    LookAtModel();
  }

  //------------
  public void Clear() {
    // No more callback
    onReady = null;
    CancelInvoke("PositionCamera");

    if (model != null) {
      // Move camera away
      heroCamera.transform.SetParent(transform);
      heroCamera.transform.localPosition = cameraOriginalPosition;
      heroCamera.transform.localRotation = cameraOriginalRotation;
      heroCamera.transform.localScale = Vector3.one;

      // Clear values
      modelHead = null;
      modelNeck = null;

      Pooler.Destroy(model.gameObject);
      model = null;
    }

    // Destroy any extras
    // Skill effect on model will now be further down tree
    BattleCharacter[] allChar = spawnPoint.GetComponentsInChildren<BattleCharacter>();
    foreach (BattleCharacter next in allChar) {
      // Don't delete ourselves for safety
      if (next.gameObject == spawnPoint) {
        continue;
      }

      // Destroy
      Pooler.Destroy(next.gameObject);
    }

    gameObject.SetActive(false);
  }

  //------------
  public void Instantiate(GameObject heroPrefab, HeroData newHeroData, System.Action readyFunc = null) {
    if (heroPrefab == null) {
      return;
    }

    // Clear deactivates this object. Every early return below leaves it inactive.
    Clear();

    GameObject newHero = Pooler.Instantiate(Pooler.PoolType.BattleOnly, heroPrefab, spawnPoint.transform.position, spawnPoint.transform.rotation);
    if (newHero == null) {
      return;
    }

    newHero.name = heroPrefab.name + "_portrait";

    // In almost all cases this won't occur
    if (dataManager == null) {
      dataManager = DataManager.Instance;
    }

    // This object is inactive here after Clear, and Unity cannot start a coroutine on an inactive
    // object, so DataManager runs it.
    dataManager.StartCoroutine(HeroesManager.FixCharacterShaders(newHero));

    // New model
    model = newHero.GetComponent<Animator>();
    if (model == null) {
      Pooler.Destroy(newHero);
      return;
    }
    heroData = newHeroData;

    model.transform.SetParent(spawnPoint.transform);
    Play();

    // Adjust camera to face near/whole of model

    onReady = readyFunc;
    // Invoke is by name, so renaming PositionCamera breaks it. After 1s it polls every 0.1s.
    Invoke("PositionCamera", 1.0f);

    gameObject.SetActive(true);
  }

  //------------
  // Set camera in head bone but don't lean
  // Instead we currently just move it back a bit
  // There can be nuances in bone naming
  // In some cases we may be able to try b_Root instead of b_Head
  void PositionCamera() {
    // Keeps retrying until some animator layer is in "Wait". A model that never reaches that state
    // is never framed.
    if (!IsIdling()) {
      Invoke("PositionCamera", 0.1f);
      return;
    }

    // Attach camera to head bone to get angle
    Transform headBone = TransformHelper.FindChildTransformInTransform(model.transform, "b_Head");
    if (headBone == null) {
      headBone = TransformHelper.FindChildTransformInTransform(model.transform, "b_Root");
    }

    if (headBone != null) {
      // Reset for repeat views
      cameraOriginalPosition = heroCamera.transform.localPosition;
      cameraOriginalRotation = heroCamera.transform.localRotation;

      // Camera
      heroCamera.transform.SetParent(headBone);
      heroCamera.transform.localPosition = Vector3.zero;
      heroCamera.transform.localRotation = Quaternion.identity;
      heroCamera.transform.localScale = Vector3.one;
      
      heroCamera.transform.SetParent(model.transform.parent);

      // Stop spinning
      heroCamera.transform.localRotation = Quaternion.identity;
      heroCamera.transform.localScale = Vector3.one;
    }

    // Raw scale from heroes portratis data
    Vector3 newScale = Vector3.one;
    newScale *= heroData.scaling;
    spawnPoint.transform.localScale = newScale;

    // Raw y position from heroes portratis data
    Vector3 newPosition = Vector3.zero;
    newPosition.y += heroData.yPosition;
    model.transform.localPosition = newPosition;

    if (headBone != null) {
      float yMin = 0.0f;
      float xMin = 0.0f;
      float zMin = 0.0f;
      SkinnedMeshRenderer[] anySMRs = model.GetComponentsInChildren<SkinnedMeshRenderer>();
      if (anySMRs != null && anySMRs.Length > 0) {
        SkinnedMeshRenderer bestMatch = anySMRs[0];
        float maxVolume = -1.0f;

        foreach (SkinnedMeshRenderer next in anySMRs) {
          // Keeps the largest renderer by bounds volume. A renderer named "body" that isn't larger
          // than the current best is taken, and the search stops there.
          float bestVolume = next.localBounds.size.x * next.localBounds.size.y * next.localBounds.size.z;
          if (bestVolume > maxVolume) {
            bestMatch = next;
            maxVolume = bestVolume;
          }
          else if (next.name.ToLower().Contains("body")) {
            bestMatch = next;
            break;
          }
        }

        // Some hinting
        xMin = bestMatch.localBounds.size.x * (model.gameObject.transform.localScale.x / 8.0f) * heroData.scaling;
        yMin = bestMatch.localBounds.size.y * (model.gameObject.transform.localScale.y / 8.0f) * heroData.scaling; ;
        zMin = bestMatch.localBounds.size.z * (model.gameObject.transform.localScale.z / 8.0f) * heroData.scaling;
      }


      // x plane - Far - Stop at middle-zero plane
      // y plane - Low - centre and a bit off
      float currentXMin = xMin * 0.5f;
      float currentYMin = yMin * 0.5f;

      // z plane - Back - Keep until face gets bigger
      float currentZMin = xMin * 0.5f * (yMin * 1.5f) / (zMin * 0.75f);
      
      if (currentZMin < 80.0f) {
        currentZMin = 80.0f;
      }

      Vector3 newCameraPosition = heroCamera.transform.localPosition;
      newCameraPosition.x -= currentXMin * 1.0f;
      newCameraPosition.y -= currentYMin * 0.5f;
      newCameraPosition.z += currentZMin;

      heroCamera.transform.localPosition = newCameraPosition;

      modelHead = headBone;
      modelNeck = headBone.parent;
      // A head parented straight to root or origin has no usable neck, so LookAtModel aims at the
      // head only.
      if (modelNeck.gameObject.name == "b_Root" || modelNeck.gameObject.name == "b_Origin") {
        modelNeck = headBone;
      }

      // Plonk down camera
      LookAtModel();
    }

    lookTimer = lookTime;
    lookAtModel = true;

    // Called once per framing. Clear nulls it, so a cleared portrait never calls back.
    if (onReady != null) {
      onReady();
      onReady = null;
    }
  }

  //------------
  public void LookAtModel() {
    if (modelHead == null) {
      return;
    }

    heroCamera.transform.LookAt(modelHead);

    if (modelNeck == null || modelHead == modelNeck) {
      return;
    }

    Vector3 firstLook = modelHead.transform.position;
    Vector3 secondLook = modelNeck.position;

    // Slightly between neck and head to get a lower eye line
    secondLook.x += (firstLook.x - secondLook.x) * 0.75f;
    secondLook.y += (firstLook.y - secondLook.y) * 0.75f;
    secondLook.z += (firstLook.z - secondLook.z) * 0.75f;

    heroCamera.transform.LookAt(secondLook);
   }

  //------------
  public void Pause() {
    if (model != null) {
      model.speed = 0.0f;
    }
  }
  
  //------------
  public void Resume() {
    if (model != null) {
      model.speed = 1.0f;
    }
  }

  //------------
  public void Play() {
    if (model != null) {
      model.Play("Wait");
    }
  }

  //------------
  private bool IsIdling() {
    if (model == null) {
      return false;
    }

    for (int i = 0; i < model.layerCount; i++) {
      if (model.GetCurrentAnimatorStateInfo(i).IsName("Wait")) {
        return true;
      }
    }

    return false;
  }
}
