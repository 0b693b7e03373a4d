// Stands in for ProCamera2D's camera script, as the game's modified copy has it: it keeps its targets and
// moves the camera with their influence-weighted mean position, unless a character owns the camera.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2D : MonoBehaviour
	{
		private static ProCamera2D _instance;

		/// <summary>
		/// The scene's camera, found on first use.
		/// </summary>
		public static ProCamera2D Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<ProCamera2D>();
				}
				return _instance;
			}
		}

		public UpdateType UpdateType = UpdateType.LateUpdate;

		public List<CameraTarget> CameraTargets = new List<CameraTarget>();

		public UnityStandardAssets.ImageEffects.DepthOfField dof;

		private Transform _xform;
		private Camera _camera;
		private bool _enabled = true;
		private BrawlerCharacterController _owner;
		// The mean position the camera was last moved to; the camera moves by how far the mean moved since,
		// so offsets that others add (shakes) stay on it.
		private Vector2 _followPoint;
		private bool _following;
		private float _verticalOffset;
		// Left and right (x, y) and bottom and top (x, y) that the view keeps within.
		private bool _hasLimits;
		private Vector2 _horizontalLimits;
		private Vector2 _verticalLimits;

		public Transform XForm
		{
			get { return _xform != null ? _xform : transform; }
		}

		public Camera GameCamera
		{
			get { return _camera != null ? _camera : GetComponent<Camera>(); }
		}

		/// <summary>
		/// Width and height the camera sees at the depth of the targets (z = 0).
		/// </summary>
		public Vector2 CurrentCameraSize
		{
			get
			{
				Camera cam = GameCamera;
				if (cam == null)
				{
					return Vector2.zero;
				}
				float height = cam.orthographic
					? 2f * cam.orthographicSize
					: 2f * Mathf.Abs(XForm.position.z) * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
				return new Vector2(height * cam.aspect, height);
			}
		}

		/// <summary>
		/// Off, the camera stops following and tells no target about its visibility.
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				_following = false;
			}
		}

		private void Awake()
		{
			_instance = this;
			_xform = transform;
			_camera = GetComponent<Camera>();
			if (dof == null)
			{
				dof = GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>();
			}
		}

		/// <summary>
		/// With a duration the target's influence fades in over that many seconds. A transform already followed
		/// keeps its target, which stops fading out.
		/// </summary>
		public CameraTarget AddCameraTarget(BrawlerCharacter brawlerCharacter, Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f)
		{
			CameraTarget target = FindTarget(targetTransform);
			if (target == null)
			{
				target = new CameraTarget { TargetTransform = targetTransform, Fade = duration > 0f ? 0f : 1f };
				CameraTargets.Add(target);
			}
			target.BrawlerCharacter = brawlerCharacter;
			target.TargetInfluenceH = targetInfluenceH;
			target.TargetInfluenceV = targetInfluenceV;
			target.Removing = false;
			target.FadeRate = duration > 0f ? 1f / duration : 0f;
			if (duration <= 0f)
			{
				target.Fade = 1f;
			}
			return target;
		}

		/// <summary>
		/// With a duration the target's influence fades out over that many seconds before it is dropped.
		/// </summary>
		public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
		{
			CameraTarget target = FindTarget(targetTransform);
			if (target == null)
			{
				return;
			}
			if (duration <= 0f)
			{
				CameraTargets.Remove(target);
				return;
			}
			target.Removing = true;
			target.FadeRate = -1f / duration;
		}

		/// <summary>
		/// A character playing a camera move owns the camera; the camera stops following until it is released.
		/// </summary>
		public void SetCameraOwner(BrawlerCharacterController owner)
		{
			_owner = owner;
		}

		public BrawlerCharacterController GetCameraOwner()
		{
			return _owner;
		}

		public void ReleaseCamera()
		{
			_owner = null;
			_following = false;
		}

		/// <summary>
		/// Raises the followed point by offset world units.
		/// </summary>
		public void ChangeVerticalOffset(float offset)
		{
			_verticalOffset = offset;
		}

		/// <summary>
		/// Keeps the view between the left and right bounds (x, y of horizontal) and the bottom and top bounds
		/// (x, y of vertical); a view wider than the bounds stays centred on them.
		/// </summary>
		public void SetCameraLimits(Vector2 horizontal, Vector2 vertical)
		{
			_hasLimits = true;
			_horizontalLimits = horizontal;
			_verticalLimits = vertical;
		}

		private static float Limit(float center, float halfSize, Vector2 limits)
		{
			float min = Mathf.Min(limits.x, limits.y) + halfSize;
			float max = Mathf.Max(limits.x, limits.y) - halfSize;
			return min > max ? (min + max) / 2f : Mathf.Clamp(center, min, max);
		}

		private CameraTarget FindTarget(Transform targetTransform)
		{
			for (int i = 0; i < CameraTargets.Count; i++)
			{
				if (CameraTargets[i].TargetTransform == targetTransform)
				{
					return CameraTargets[i];
				}
			}
			return null;
		}

		private void LateUpdate()
		{
			if (UpdateType == UpdateType.LateUpdate)
			{
				Move(Time.deltaTime);
			}
		}

		private void FixedUpdate()
		{
			if (UpdateType == UpdateType.FixedUpdate)
			{
				Move(Time.fixedDeltaTime);
			}
		}

		private void Move(float deltaTime)
		{
			UpdateFades(deltaTime);
			if (!_enabled)
			{
				return;
			}
			UpdateVisibility();
			if (_owner != null)
			{
				return;
			}
			float weightH = 0f;
			float weightV = 0f;
			Vector2 sum = Vector2.zero;
			for (int i = 0; i < CameraTargets.Count; i++)
			{
				CameraTarget target = CameraTargets[i];
				if (target.TargetTransform == null)
				{
					continue;
				}
				Vector3 position = target.TargetTransform.position;
				float influenceH = target.TargetInfluenceH * target.Fade;
				float influenceV = target.TargetInfluenceV * target.Fade;
				sum.x += position.x * influenceH;
				sum.y += position.y * influenceV;
				weightH += influenceH;
				weightV += influenceV;
			}
			if (weightH <= 0f && weightV <= 0f)
			{
				return;
			}
			if (!_following)
			{
				_followPoint = new Vector2(XForm.position.x, XForm.position.y);
				_following = true;
			}
			Vector2 mean = new Vector2(weightH > 0f ? sum.x / weightH : _followPoint.x, weightV > 0f ? sum.y / weightV + _verticalOffset : _followPoint.y);
			if (_hasLimits)
			{
				Vector2 size = CurrentCameraSize;
				mean = new Vector2(Limit(mean.x, size.x / 2f, _horizontalLimits), Limit(mean.y, size.y / 2f, _verticalLimits));
			}
			XForm.position += new Vector3(mean.x - _followPoint.x, mean.y - _followPoint.y, 0f);
			_followPoint = mean;
		}

		private void UpdateFades(float deltaTime)
		{
			for (int i = CameraTargets.Count - 1; i >= 0; i--)
			{
				CameraTarget target = CameraTargets[i];
				if (target.FadeRate == 0f)
				{
					continue;
				}
				target.Fade = Mathf.Clamp01(target.Fade + target.FadeRate * deltaTime);
				if (target.Removing && target.Fade <= 0f)
				{
					CameraTargets.RemoveAt(i);
				}
				else if (!target.Removing && target.Fade >= 1f)
				{
					target.FadeRate = 0f;
				}
			}
		}

		/// <summary>
		/// Tells each followed fighter whether it is inside the view, so it can show or hide its radar dot.
		/// </summary>
		private void UpdateVisibility()
		{
			Vector2 size = CurrentCameraSize;
			Vector3 center = XForm.position;
			for (int i = CameraTargets.Count - 1; i >= 0; i--)
			{
				CameraTarget target = CameraTargets[i];
				if (target.BrawlerCharacter == null || target.TargetTransform == null)
				{
					continue;
				}
				Vector3 position = target.TargetTransform.position;
				bool isVisible = Mathf.Abs(position.x - center.x) <= size.x / 2f
					&& position.y + target.TargetHeight >= center.y - size.y / 2f
					&& position.y <= center.y + size.y / 2f;
				target.BrawlerCharacter.ToggleCharacterVisibility(target, isVisible, UpdateType);
			}
		}
	}
}
