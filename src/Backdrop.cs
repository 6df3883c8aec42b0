/*
 * Moves a backdrop to follow the device gyro and swaps its sprites between day and night sets.
 * About thirty times a second, Update turns the gyro attitude into roll and tilt using a hidden
 * child transform, clamps them to rotationExtents and scales them into movementExtents as an
 * anchored position. SetMode waits for AssetsManager when assets are not ready yet, and reapplies
 * itself once they are.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Backdrop : MonoBehaviour
{
  public BackdropMode mode;
  public List<Sprite> daySprites = new List<Sprite>();
  public List<Sprite> nightSprites = new List<Sprite>();
  public List<Image> images = new List<Image>();
  /// <summary>
  /// Entry 0 holds the minimum and entry 1 the maximum angles; both are required.
  /// </summary>
  public List<Vector2> rotationExtents = new List<Vector2>();
  public Vector2 movementExtents = new Vector2();
  public bool testGyro;

  private float updateTime;
  private float updateRate = 1f / 30f;
  private Transform rotationTransform;

  public enum BackdropMode
  {
    Day,
    Night
  }

  private void Awake()
  {
    SetMode(mode);
  }

  private void Start()
  {
    Input.gyro.enabled = true;
  }

  private void Update()
  {
    updateTime += Time.deltaTime;
    if (updateTime >= updateRate)
    {
      if(Input.gyro.enabled)
      {
        UpdateGyro(Input.gyro.attitude);
      }

      // Leftover time is kept, so the update rate holds even across uneven frames.
      while (updateTime > updateRate)
      {
        updateTime -= updateRate;
      }
    }
  }

  private float getRoll (Quaternion quaternion)
  {
    // Both angle readers reuse one scratch transform: they set the attitude, undo z, then read an
    // Euler angle in the range 0 to 360.
    Transform destination = rotationTransform;

    destination.rotation = Quaternion.identity;
    destination.localRotation = quaternion;
    destination.Rotate (0f, 0f, (destination.localEulerAngles.z * -1));

    float roll = destination.localEulerAngles.x;

    return roll;
  }

  private float getTilt (Quaternion quaternion)
  {
    Transform destination = rotationTransform;

    destination.rotation = Quaternion.identity;
    destination.localRotation = quaternion;
    destination.Rotate (0f, 0f, (destination.localEulerAngles.z * -1));
    destination.Rotate
      ((destination.localEulerAngles.x * -1), 0f, 0f);

    float tilt = destination.localEulerAngles.y;

    return tilt;
  }

  private void UpdateGyro(Quaternion quaternion)
  {
    if(rotationTransform == null)
    {
      // The scratch transform is created on the first gyro update and parented to the backdrop.
      GameObject newRotationObject = new GameObject();
      newRotationObject.name = "rotationObject";
      newRotationObject.transform.SetParent(transform);
      rotationTransform = newRotationObject.transform;
    }

    Vector3 eulerRotation;

    eulerRotation = new Vector3();
    eulerRotation.x = getRoll(quaternion);
    eulerRotation.y = getTilt(quaternion);

    // Maps 0 to 360 into -180 to 180, then flips the sign, so 350 becomes -10 and then 10.
    if (eulerRotation.x > 180)
    {
      eulerRotation.x = eulerRotation.x - 360;
    }
    eulerRotation.x = -eulerRotation.x;

    if (eulerRotation.y > 180)
    {
      eulerRotation.y = eulerRotation.y - 360;
    }
    eulerRotation.y = -eulerRotation.y;

    // Tilt drives horizontal movement and roll drives vertical movement.
    Vector2 spritePosition = new Vector2(
      eulerRotation.y, eulerRotation.x
    );

    if(spritePosition.x < rotationExtents[0].x)
    {
      spritePosition.x = rotationExtents[0].x;
    }
    else if(spritePosition.x > rotationExtents[1].x)
    {
      spritePosition.x = rotationExtents[1].x;
    }

    if(spritePosition.y < rotationExtents[0].y)
    {
      spritePosition.y = rotationExtents[0].y;
    }
    else if(spritePosition.y > rotationExtents[1].y)
    {
      spritePosition.y = rotationExtents[1].y;
    }

    Vector2 newBackdropPos = new Vector2();
    // With x extents of -20 to 20 and a movement of 100, a clamped 10 gives 10 / 40 * 100 = 25.
    newBackdropPos.x = spritePosition.x /
      (rotationExtents[1].x - rotationExtents[0].x) *
      movementExtents.x;
    newBackdropPos.y = spritePosition.y /
      (rotationExtents[1].y - rotationExtents[0].y) *
      movementExtents.y;
    SetPosition(newBackdropPos);
  }

  private void SetPosition(Vector2 newPosition)
  {
    RectTransform rect = GetComponent<RectTransform>();
    rect.anchoredPosition3D = new Vector3(
      newPosition.x,
      newPosition.y,
      0
    );
  }

  public void SetMode(BackdropMode newMode)
  {
    if(!AssetsManager.AssetsReady())
    {
      // The local copy is what the deferred callback captures.
      BackdropMode theNewMode = newMode;
      AssetsManager.TellMeWhenAssetsReady(
        () => SetMode(theNewMode)
      );
      return;
    }

    mode = newMode;

    List<Sprite> sprites = SpritesForMode(mode);

    // Images and sprites are paired by index; images beyond the sprite count keep their current
    // sprite.
    for(int i = 0; i < images.Count; i++)
    {
      if(i >= sprites.Count)
      {
        break;
      }

      Sprite sprite = sprites[i];
      Image image = images[i];

      AssetsManager.SetSprite(image, sprite);
    }
  }

  private List<Sprite> SpritesForMode(BackdropMode newMode)
  {
    switch(newMode)
    {
      case BackdropMode.Day:
        return daySprites;
      case BackdropMode.Night:
        return nightSprites;
    }

    // Any value outside the enum falls back to night.
    return nightSprites;
  }
}
