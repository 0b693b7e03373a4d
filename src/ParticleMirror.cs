/*
 * Keeps a particle system mirrored to match the sign of a root transform's x scale. Each render
 * callback compares the current sign with the last one seen and calls Flip only when it changes,
 * so a flip happens once per sign change. Awake runs the same check so that a root already
 * mirrored at start is flipped at once. Flip mirrors this transform's rotation while restoring
 * each child's world pose, and can negate the material's texture scale.
 */
using UnityEngine;


[RequireComponent(typeof(ParticleSystem))]
public class ParticleMirror : MonoBehaviour {

  public enum Axis
  {
    X,
    Y,
    Z
  }

  public Transform root;

  public Axis flipAxis = Axis.Z;
  public bool flipRotation = true;
  public bool flipTextureScaleX = false;
  public bool flipTextureScaleY = false;

  Transform _transform;
  ParticleSystemRenderer _renderer;
  float _lastXScaleSign;

  int _tmpIdx, _tmpCount;
	Transform _tmp;

  void Awake()
  {
    _transform = transform;
    _renderer = GetComponent<ParticleSystemRenderer>();
    _lastXScaleSign = 1f;

    if (!root) {
      Debug.LogWarning("[" + this + "] root is not defined! Particle mirroring might not work!", this);
      // Without a root, the component watches its own scale.
      root = _transform;
    }
    
    OnWillRenderObject();
  }

  void OnWillRenderObject()
  {
    float xScaleSign = GetXScaleSign();
    // _lastXScaleSign starts at 1, so only a negative sign triggers the first flip.
    if (xScaleSign != _lastXScaleSign)
    {
      _lastXScaleSign = xScaleSign;
      Flip();
    }
  }

  void Flip()
  {
    // Deal with node rotation
    if (flipRotation)
    {
      // Children's world positions and rotations are saved first so they can be restored, leaving
      // only this node's own rotation changed.
      var parentPositions = new Vector3[_transform.childCount];
      var parentRotations = new Quaternion[_transform.childCount];

      _tmpIdx = 0;
      _tmpCount = _transform.childCount;
      while (_tmpIdx < _tmpCount) 
			{
				_tmp = _transform.GetChild(_tmpIdx);
				
        parentPositions[_tmpIdx] = _tmp.position;
        parentRotations[_tmpIdx] = _tmp.rotation;
				
        _tmpIdx++;
      };

      // Figure out rotation correction
      Vector3 angles = Vector3.zero;
      // For the X or Y axis the node is turned 90 degrees so that the quaternion step below acts
      // on the chosen axis; Z needs no correction.
      switch (flipAxis)
      {
        case Axis.X: angles = new Vector3(0, 90f, 0); break;
        case Axis.Y: angles = new Vector3(90f, 0, 0); break;
      }


      if (angles != Vector3.zero)
      {
        _transform.Rotate(angles, Space.Self);
      }
      
      // Rotate root around its own X axis
      Quaternion rotation = _transform.rotation;
      _transform.rotation = new Quaternion(
        -rotation.x, // inverse x
        rotation.y,
        rotation.z,
        -rotation.w
      );
      
      // Undoes the temporary axis correction after the mirror step.
      if (angles != Vector3.zero)
      {
        _transform.Rotate(-angles, Space.Self);
      }

      // Set node positions to previous values (so only rotation is affected)
      _tmpIdx = 0;
      while (_tmpIdx < _tmpCount) 
			{
				_tmp = _transform.GetChild(_tmpIdx);
				
        _tmp.position = parentPositions[_tmpIdx];
        _tmp.rotation = parentRotations[_tmpIdx];
				
        _tmpIdx++;
      };
    }

    // Deal with texture offsets
    if (flipTextureScaleX || flipTextureScaleY)
    {
      // Renderer.material returns this renderer's own material instance, so the negated scale
      // doesn't alter the shared material asset.
      var textureScale = _renderer.material.mainTextureScale;
      if (flipTextureScaleX) textureScale.x *= -1f;
      if (flipTextureScaleY) textureScale.y *= -1f;
      _renderer.material.mainTextureScale = textureScale;
    }
  }

  private float GetXScaleSign()
  {
    // Mathf.Sign returns 1 for zero, so a zero scale counts as unmirrored.
    return Mathf.Sign(root.localScale.x);
  }

}
