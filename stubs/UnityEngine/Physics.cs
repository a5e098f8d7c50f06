// Stand-in for the game engine's physics queries and cameras. There is no simulation: rays and
// spheres are tested for real against the active box and sphere colliders, bodies keep their values,
// forces change velocities, and cameras project screen points for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component {
		const float step = 0.02f;
		public Vector3 velocity, angularVelocity, centerOfMass;
		public float mass = 1, drag, angularDrag = 0.05f;
		public void AddForce (Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce (float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
		/// <summary>
		/// Unity applies forces at the next physics step using the fixed time step. This stub
		/// changes the velocity at once and, for Force and Acceleration, always scales by 0.02
		/// seconds.
		/// </summary>
		public void AddForce (Vector3 force, ForceMode mode) {
			velocity += mode == ForceMode.Force ? force / mass * step : mode == ForceMode.Acceleration ? force * step
				: mode == ForceMode.Impulse ? force / mass : force;
		}
		/// <summary>
		/// This stub divides torque by mass. Unity divides by the body's inertia tensor.
		/// </summary>
		public void AddTorque (Vector3 torque) { angularVelocity += torque / mass * step; }
		public void AddTorque (float x, float y, float z) { AddTorque(new Vector3(x, y, z)); }
		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode) {
			AddForce(force, mode);
			angularVelocity += Vector3.Cross(position - transform.TransformPoint(centerOfMass), force) / (mode == ForceMode.VelocityChange ? 1 : mass);
		}
		/// <summary>
		/// This stub does nothing, since it has no sleeping bodies; Unity wakes a sleeping body
		/// here.
		/// </summary>
		public void WakeUp () { }
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Vector2 lightmapCoord;
		public Transform transform { get { return collider.attachedRigidbody ? collider.attachedRigidbody.transform : collider.transform; } }
	}

	public class Collision {
		public Collision (Collider collider) { this.collider = collider; }
		public Collider collider { get; private set; }
		public Transform transform { get { return collider.attachedRigidbody ? collider.attachedRigidbody.transform : collider.transform; } }
	}

	public class Collider : Component {
		public bool enabled = true, isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal virtual bool Raycast (Ray ray, out RaycastHit hit) { hit = default(RaycastHit); return false; }
		internal virtual bool Overlaps (Vector3 point, float radius) { return false; }
	}

	/// <summary>
	/// This stub inherits the base tests, so it is never hit by rays or found by overlaps. Unity
	/// tests the actual mesh.
	/// </summary>
	public class MeshCollider : Collider { }

	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
		internal override bool Raycast (Ray ray, out RaycastHit hit) {
			hit = default(RaycastHit);
			// In the box's own space the ray stays straight and its parameter still counts world distance.
			Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector3 normal = Vector3.zero;
			for (int i = 0; i < 3; i++) {
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, h = (i == 0 ? size.x : i == 1 ? size.y : size.z) / 2;
				if (Mathf.Abs(di) < 1e-8f) { if (Mathf.Abs(oi) > h) return false; continue; }
				float t1 = (-h - oi) / di, t2 = (h - oi) / di;
				if (Mathf.Min(t1, t2) > near) {
					near = Mathf.Min(t1, t2);
					normal = new Vector3(i == 0 ? -Mathf.Sign(di) : 0, i == 1 ? -Mathf.Sign(di) : 0, i == 2 ? -Mathf.Sign(di) : 0);
				}
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			if (near < 0 || near > far) return false;
			hit = new RaycastHit { point = ray.GetPoint(near), normal = (transform.rotation * normal).normalized, distance = near, collider = this };
			return true;
		}
		internal override bool Overlaps (Vector3 point, float radius) {
			Vector3 p = transform.InverseTransformPoint(point) - center, h = size / 2;
			Vector3 closest = new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
			return Vector3.Distance(transform.TransformPoint(closest + center), point) <= radius;
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
		internal override bool Raycast (Ray ray, out RaycastHit hit) {
			hit = default(RaycastHit);
			Vector3 m = ray.origin - WorldCenter;
			float b = Vector3.Dot(m, ray.direction), c = m.sqrMagnitude - WorldRadius * WorldRadius, disc = b * b - c;
			if (c < 0 || b > 0 || disc < 0) return false;
			float t = -b - Mathf.Sqrt(disc);
			hit = new RaycastHit { point = ray.GetPoint(t), normal = (ray.GetPoint(t) - WorldCenter).normalized, distance = t, collider = this };
			return true;
		}
		internal override bool Overlaps (Vector3 point, float r) { return Vector3.Distance(point, WorldCenter) <= r + WorldRadius; }
	}

	public struct WheelFrictionCurve { public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness; }
	public struct WheelHit { public float forwardSlip, sidewaysSlip; public Vector3 point; public Collider collider; }

	public class WheelCollider : Collider {
		public float motorTorque, brakeTorque, steerAngle, rpm, radius = 0.5f, suspensionDistance = 0.3f;
		public WheelFrictionCurve forwardFriction, sidewaysFriction;
		public bool isGrounded { get { WheelHit h; return GetGroundHit(out h); } }
		// Grounded when something other than its own body lies within the wheel and its suspension below it.
		public bool GetGroundHit (out WheelHit hit) {
			Rigidbody own = attachedRigidbody;
			RaycastHit ground = Physics.Hits(new Ray(transform.position, -transform.up), radius + suspensionDistance, Physics.DefaultRaycastLayers)
				.FirstOrDefault(h => !h.collider.isTrigger && (own == null || h.collider.attachedRigidbody != own));
			// The slip values always stay zero here. Unity fills them from its wheel simulation.
			hit = new WheelHit { point = ground.point, collider = ground.collider };
			return ground.collider != null;
		}
	}

	public static class Physics {
		public const int DefaultRaycastLayers = ~(1 << 2);

		internal static IEnumerable<RaycastHit> Hits (Ray ray, float maxDistance, int layerMask) {
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask)) {
				RaycastHit hit;
				if (c.Raycast(ray, out hit) && hit.distance <= maxDistance) hits.Add(hit);
			}
			return hits.OrderBy(h => h.distance);
		}
		static IEnumerable<Collider> Colliders (int layerMask) {
			return Engine.Live().Where(g => g.activeInHierarchy && (layerMask & 1 << g.layer) != 0)
				.SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);
		}

		public static bool Raycast (Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast (Ray ray, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = Hits(ray, maxDistance, layerMask).FirstOrDefault();
			return hit.collider != null;
		}
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) {
			return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		}
		public static bool Raycast (Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			RaycastHit hit;
			return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		}
		public static Collider[] OverlapSphere (Vector3 position, float radius, int layerMask) {
			return Colliders(layerMask).Where(c => c.Overlaps(position, radius)).ToArray();
		}
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60, nearClipPlane = 0.3f, orthographicSize = 5;
		public bool orthographic;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
		public static Camera[] allCameras {
			get { return Engine.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray(); }
		}
		// Screen pixels to world: z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint (Vector3 p) {
			float halfHeight = orthographic ? orthographicSize : p.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			Vector3 local = new Vector3((p.x / Screen.width * 2 - 1) * halfHeight * aspect, (p.y / Screen.height * 2 - 1) * halfHeight, p.z);
			return transform.position + transform.rotation * local;
		}
		public Ray ScreenPointToRay (Vector3 p) {
			Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			return new Ray(near, ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1)) - near);
		}
	}
}
