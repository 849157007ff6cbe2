using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.Pathing
{
	/// <summary>
	/// This is an object that holds a list of waypoints that the GO can follow
	/// </summary>
	public class Path : GameBase
	{
		public void MovePoints(Vector3 incriment)
		{
			for (int i = 0; i < points.Count; i++)
				points[i] += incriment;
		}

		public void ClearPoints()
		{
			pointstoremove.AddRange(points);
		}

		List<Vector3> points;

		private static SpriteBatch spriteBatch;

		List<Vector3> pointstoremove = new List<Vector3>();

		/// <summary>
		/// The texture to draw the line with
		/// </summary>
		public Texture2D LineTexture;

		/// <summary>
		/// The size of the line in pixels
		/// </summary>
		public float LineSize;
		/// <summary>
		/// The color of the lines (white by default)
		/// </summary>
		public Color LineColor = Color.White;

		/// <summary>
		/// The opacity of the line
		/// </summary>
		public float LineOpacity;

		/// <summary>
		/// Should the lines be drawn into the 3D stage not as a 2D shader draw, or
		/// as a 2D sprite overlay
		/// </summary>
		public bool draw3D = false;

		public Path(string id)
			: base(id, Vector3.Zero, Vector3.Zero)
		{
			points = new List<Vector3>();
			this.Initialize();
		}

		public void RemoveLastpoint()
		{
			if (this.points.Count > 0)
				pointstoremove.Add(points[points.Count-1]);
		}


		/// <summary>
		/// Create a new path template
		/// </summary>
		/// <param name="id">The id of the new path</param>
		/// <param name="points">The list of points in the path</param>
		public Path(string id, List<Vector3> points)
			: base(id, new Vector3(), new Vector3())
		{
			this.points = points;
			this.Initialize();
		}

		/// <summary>
		/// Called on creation, sets up the spritebatch for drawing the lines
		/// </summary>
		public void Initialize()
		{
			if (spriteBatch == null && Component.Game != null)
				spriteBatch = Component.GetService<SpriteBatch>();
			this.pointstoremove = new List<Vector3>();
		}

		/// <summary>
		/// Create a new path with a premade array of points
		/// </summary>
		/// <param name="id">The id of the path</param>
		/// <param name="points">the array of points</param>
		public Path(string id, Vector3[] points)
			: base(id, new Vector3(), new Vector3())
		{
			this.points = new List<Vector3>();
			this.points.AddRange(points);

			this.Initialize();
		}

		/// <summary>
		/// Access the individual points in the path
		/// </summary>
		/// <param name="index">the index of the path</param>
		/// <returns>position of the waypoint</returns>
		public Vector3 this[int index]
		{
			get 
			{ 
				return points[index]; 
			}
			set 
			{ 
				points[index] = value; 
			}
		}

		/// <summary>
		/// The list of points in the path, you can change out the whole path
		/// by changing this value
		/// </summary>
		public List<Vector3> Points
		{
			get
			{
				return this.points;
			}
			set
			{
				this.points = value;
			}
		}

		/// <summary>
		/// Get the total number of waypoints in the path
		/// </summary>
		public int TotalWaypoints
		{
			get
			{
				return this.points.Count;
			}
		}

		/// <summary>
		/// Get the location of the GO on the path after a certain time and speed.  It assumes that
		/// the starting point is on the path
		/// </summary>
		/// <param name="speed">speed at which the GO should travel on the path</param>
		/// <param name="time">total time traveling on the path</param>
		/// <param name="point">what index of the path does the GO start the path on</param>
		/// <returns></returns>
		public Vector3 GetLocation(float speed, double time)
		{
			return GetLocation(speed, time, 1);
		}

		public float GetAngle()
		{
			return GetAngle(1);
		}

		public Vector3 GetLocation(float speed, double time, int point)
		{
			if (this.points.Count > 1)
			{
				if (point > 0)
				{
					Vector3 pointA = this.points[point - 1], pointB = this.points[point];
					float total = Vector3.Distance(pointA, pointB);
					float move = (float)(speed * time);
					if (move >= total)
						return pointB;
					return Vector3.Lerp(pointA, pointB, move / total);
				}
				return this.points[0];
			}
			return this.points[0];
		}

		/// <summary>
		/// Gets the location on the path of a GO after a certain time and speed.  It assumes that
		/// the starting point is on the path
		/// </summary>
		/// <param name="speed">speed at which the GO should travel on the path</param>
		/// <param name="time">total time traveling on the path</param>
		/// <param name="point">what index of the path does the GO start the path on</param>
		/// <param name="result">location where the result is stored</param>
		/// <returns>returns percentage done on the path</returns>
		public float GetLocation(float speed, double time, int point, ref Vector3 result)
		{
			if (this.points.Count > 1)
			{
				if (point > 0)
				{
					Vector3 pointA = this.points[point - 1], pointB = this.points[point];

					float total = Vector3.Distance(pointA, pointB);
					float move = (float)(speed * time);

					if (move >= total)
					{
						result = pointB;
						return 1f;
					}
						

					Vector3.Lerp(ref pointA, ref pointB, move / total, out result);
					return move / total;
				}
				result = this.points[0];
				return 1f;
			}
			result = this.points[0];
			return 1f;
		}

		/// <summary>
		/// Gets the location of the GO on the path, but this version should be used when
		/// the GO is not currently at the starting point.  This is mainly used for "wander"
		/// AI behaviors.
		/// </summary>
		/// <param name="startPoint">starting point position</param>
		/// <param name="speed">speed at which the GO should travel on the path</param>
		/// <param name="time">total time traveling on the path</param>
		/// <param name="point">what index of the path does the GO start the path on</param>
		/// <returns></returns>
		public Vector3 GetLocation(Vector3 startPoint, float speed, double time, int point)
		{
			if (point >= 0)
			{
				Vector3 pointA = startPoint, pointB = this.points[point];

				float total = Vector3.Distance(pointA, pointB);
				float move = (float)(speed * time);

				if (move >= total)
					return pointB;

				return Vector3.Lerp(pointA, pointB, move / total);
			}
			else
			{
				// Go backwards from the start point
				Vector3 normalized = this.points[1] - this.points[0];
				normalized.Normalize();
				return startPoint - normalized * (speed * (float)time);
			}
		}

		/// <summary>
		/// Gets the location of the GO on the path, but this version should be used when
		/// the GO is not currently at the starting point.  This is mainly used for "wander"
		/// AI behaviors.  It places the result in a vector to avoid the creation of garbage.
		/// </summary>
		/// <param name="startPoint">starting point position</param>
		/// <param name="speed">speed at which the GO should travel on the path</param>
		/// <param name="time">total time traveling on the path</param>
		/// <param name="point">what index of the path does the GO start the path on</param>
		/// <param name="result">location where the result is stored</param>
		/// <returns></returns>
		public void GetLocation(Vector3 startPoint, float speed, double time, int point, ref Vector3 result)
		{
			if (point >= 0)
			{
				Vector3 pointA = startPoint, pointB = this.points[point];

				float total = Vector3.Distance(pointA, pointB);
				float move = (float)(speed * time);

				if (move >= total)
				{
					result = pointB;
					return;
				}

				Vector3.Lerp(ref pointA, ref pointB, move / total, out result);
			}
			else
			{
				// Go backwards from the start point
				Vector3 normalized = this.points[1] - this.points[0];
				normalized.Normalize();
				result = startPoint - normalized * (speed * (float)time);
			}
		}

		/// <summary>
		/// Gets the angle of a point that the GO is traveling on
		/// </summary>
		/// <param name="point">whichpoint to find the angle</param>
		/// <returns></returns>
		public float GetAngle(int point)
		{
			if (this.points.Count > 1)
			{
				if (point > 0)
				{
					return (float)Math.Atan2(this.points[point].Y - this.points[point - 1].Y, this.points[point].X - this.points[point - 1].X);
				}
			}
			return 0f;
		}

		public override void Update(GameTime gameTime)
		{
			foreach (Vector3 v in this.pointstoremove)
				this.points.Remove(v);
			this.pointstoremove.Clear();
		}

		public override string ToString()
		{
			String toString = "{" + this.objectID + " ";
			foreach (Vector3 pos in this.points)
			{
				toString += pos.ToString();
			}

			toString += "}";

			return toString;
		}

		public override void Draw(GameTime gameTime)
		{
			if (spriteBatch != null)
			{
				if (this.points.Count > 1)
				{
					if (this.LineTexture != null && this.LineSize > 0)
					{
						if (this.draw3D)
						{

						}
						else
						{
							for (int i = 1; i < this.points.Count; i++)
							{
								Vector2 pointA = new Vector2(this.points[i - 1].X, this.points[i - 1].Y);

								Vector2 pointB = new Vector2(this.points[i].X, this.points[i].Y);

								float dist = Vector2.Distance(pointA, pointB);

								float angle = (float)Math.Atan2(pointB.Y - pointA.Y, pointB.X - pointA.X);

								this.LineColor.A = (byte)this.LineOpacity;

								spriteBatch.Draw(this.LineTexture, pointA,
									null, this.LineColor, angle, Vector2.Zero,
									new Vector2(dist, this.LineSize), SpriteEffects.None, this.points[i - 1].Z);
							}
						}
					}
				}
			}
		}
	}
}
