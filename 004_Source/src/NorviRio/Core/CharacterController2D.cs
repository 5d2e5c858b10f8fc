namespace NorviRio.Core
{
	/// <summary>
	/// Moves a circle through the arena's geometry: it stops at what it hits and slides along it,
	/// and reports ground, ceiling and wall contacts of the last move.
	/// </summary>
	public sealed class CharacterController2D
	{
		/// <summary>
		/// Sweeps per move; each contact uses one and slides the rest of the move along the surface.
		/// </summary>
		private const int MaxIterations = 4;

		/// <summary>
		/// Gap kept between the circle and a surface it stops at.
		/// </summary>
		private const float SkinWidth = 0.01f;

		/// <summary>
		/// Surfaces whose normal points up more than this are ground, down more than this ceiling.
		/// </summary>
		private const float GroundNormalMinY = 0.05f;

		/// <summary>
		/// Ground steeper than 60 degrees (normal Y under 0.5) is a wall when walls collide.
		/// </summary>
		private const float WalkableNormalMinY = 0.5f;

		private readonly Arena _arena;
		private readonly float _radius;

		public CharacterController2D(Arena arena, float radius)
		{
			_arena = arena;
			_radius = radius;
			GroundNormal = new Vector2D(0f, 1f);
			SurfaceNormal = new Vector2D(0f, 1f);
		}

		public Vector2D Position { get; set; }

		public float Radius
		{
			get { return _radius; }
		}

		/// <summary>
		/// The part of the last move that could not be made, slid along the last surface hit (zero
		/// when the move was made in full).
		/// </summary>
		public Vector2D Velocity { get; private set; }

		/// <summary>
		/// The last move touched ground, a ceiling, or anything at all.
		/// </summary>
		public bool HitGround { get; private set; }

		public bool HitCeiling { get; private set; }

		public bool Collided { get; private set; }

		/// <summary>
		/// Normal of the last ground touched.
		/// </summary>
		public Vector2D GroundNormal { get; private set; }

		/// <summary>
		/// Normal of the last surface touched.
		/// </summary>
		public Vector2D SurfaceNormal { get; private set; }

		/// <summary>
		/// Sine of the ground's angle: 0 on flat ground, 1 on a vertical face.
		/// </summary>
		public float Slope
		{
			get { return MathUtils.Abs(GroundNormal.X); }
		}

		/// <summary>
		/// Moves by delta, sliding along what it hits. With collideWithWalls, ground steeper than
		/// the walkable limit blocks like an upright wall, so the move does not climb or slide down
		/// it; without, every surface is slid along as it lies. With stickToGround, a move that
		/// leaves the ground without rising steps down onto ground close below.
		/// </summary>
		public void Move(Vector2D delta, bool collideWithWalls, bool stickToGround)
		{
			HitGround = false;
			HitCeiling = false;
			Collided = false;

			Vector2D remaining = delta;
			for (int i = 0; i < MaxIterations && remaining.SquareMagnitude > 0f; i++)
			{
				RayHit2D hit;
				if (!SweepTo(remaining, out hit))
				{
					Position += remaining;
					remaining = Vector2D.Zero;
					break;
				}

				float length = remaining.Magnitude;
				Vector2D direction = remaining * (1f / length);
				Position = Position + direction * hit.Distance + hit.Normal * SkinWidth;
				Vector2D slideNormal = Touch(hit.Normal, collideWithWalls);

				remaining = direction * MathUtils.Max(length - hit.Distance, 0f);
				float into = Vector2D.Dot(remaining, slideNormal);
				if (into < 0f)
				{
					remaining -= slideNormal * into;
				}
			}

			Velocity = remaining;

			if (stickToGround && !HitGround && delta.Y <= 0f)
			{
				StepDown(MathUtils.Abs(delta.X) + SkinWidth * 2f);
			}
		}

		/// <summary>
		/// Moves down by up to distance onto ground. Returns false, and stays put, when there is no
		/// ground that close.
		/// </summary>
		public bool StepDown(float distance)
		{
			RayHit2D hit;
			if (!SweepTo(new Vector2D(0f, -distance), out hit) || hit.Normal.Y <= GroundNormalMinY)
			{
				return false;
			}

			Position = Position + new Vector2D(0f, -hit.Distance) + hit.Normal * SkinWidth;
			HitGround = true;
			GroundNormal = hit.Normal;
			return true;
		}

		/// <summary>
		/// Moves by delta up to the first surface and stops there, without sliding.
		/// </summary>
		public void SimpleSweep(Vector2D delta)
		{
			HitGround = false;
			HitCeiling = false;
			Collided = false;

			RayHit2D hit;
			if (!SweepTo(delta, out hit))
			{
				Position += delta;
				Velocity = Vector2D.Zero;
				return;
			}

			float length = delta.Magnitude;
			Vector2D direction = delta * (1f / length);
			Position = Position + direction * hit.Distance + hit.Normal * SkinWidth;
			Touch(hit.Normal, false);
			Velocity = direction * MathUtils.Max(length - hit.Distance, 0f);
		}

		private bool SweepTo(Vector2D delta, out RayHit2D hit)
		{
			Vector2D start = Position;
			Vector2D end = Position + delta;
			return _arena.SweepCircle(ref start, ref end, _radius, CollisionUtils.ALL_COLLIDERS, out hit);
		}

		/// <summary>
		/// Records a contact and returns the normal the move slides along.
		/// </summary>
		private Vector2D Touch(Vector2D normal, bool collideWithWalls)
		{
			Collided = true;
			SurfaceNormal = normal;

			if (normal.Y > GroundNormalMinY)
			{
				HitGround = true;
				GroundNormal = normal;
			}
			else if (normal.Y < -GroundNormalMinY)
			{
				HitCeiling = true;
			}

			if (collideWithWalls && normal.Y > -GroundNormalMinY && normal.Y < WalkableNormalMinY)
			{
				return new Vector2D(normal.X < 0f ? -1f : 1f, 0f);
			}

			return normal;
		}
	}
}
