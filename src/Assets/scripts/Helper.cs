/*
 * Static helpers built on BlockDirection. They map a heading to grid offsets, rotations and tilt
 * axes, work out left, right and opposite turns, and decide or check turns for turn blocks. A
 * single shared System.Random drives the T-junction choice and the decoration yaw.
 */
using System;
using UnityEngine;

public class Helper
{
	/// <summary>
	/// One generator is shared by autoTurn and decoRotation.
	/// </summary>
	private static System.Random random = new System.Random ();
	/// <summary>
	/// Only autoTurn writes this, and only for T blocks, so after other blocks it keeps the
	/// previous side.
	/// </summary>
	public static string autoTurnDirection;

	/// <summary>
	/// North is +z and east is +x, each step 5 units long; an unknown value gives zero.
	/// </summary>
	public static Vector3 directionToOffset (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return new Vector3 (0, 0, 5);
		} else if (direction == BlockDirection.east) {
			return new Vector3 (5, 0, 0);
		} else if (direction == BlockDirection.south) {
			return new Vector3 (0, 0, -5);
		} else if (direction == BlockDirection.west) {
			return new Vector3 (-5, 0, 0);
		}
		return new Vector3 (0, 0, 0);
	}

	/// <summary>
	/// Seen from above with north at +z, left is counter-clockwise: north → west → south → east. An
	/// unknown value falls back to north, as in the helpers below.
	/// </summary>
	public static BlockDirection turnLeft (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return BlockDirection.west;
		} else if (direction == BlockDirection.east) {
			return BlockDirection.north;
		} else if (direction == BlockDirection.south) {
			return BlockDirection.east;
		} else if (direction == BlockDirection.west) {
			return BlockDirection.south;
		}
		return BlockDirection.north;
	}

	public static BlockDirection turnRight (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return BlockDirection.east;
		} else if (direction == BlockDirection.east) {
			return BlockDirection.south;
		} else if (direction == BlockDirection.south) {
			return BlockDirection.west;
		} else if (direction == BlockDirection.west) {
			return BlockDirection.north;
		}
		return BlockDirection.north;
	}

	public static BlockDirection oppositeDirection (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return BlockDirection.south;
		}
		if (direction == BlockDirection.east) {
			return BlockDirection.west;
		}
		if (direction == BlockDirection.south) {
			return BlockDirection.north;
		}
		if (direction == BlockDirection.west) {
			return BlockDirection.east;
		}
		return BlockDirection.north;
	}

	/// <summary>
	/// The yaw matches directionToOffset: east is 90°, which faces +x.
	/// </summary>
	public static Quaternion directionToRotate (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return Quaternion.Euler (0, 0, 0);
		} else if (direction == BlockDirection.east) {
			return Quaternion.Euler (0, 90, 0);
		} else if (direction == BlockDirection.south) {
			return Quaternion.Euler (0, 180, 0);
		} else if (direction == BlockDirection.west) {
			return Quaternion.Euler (0, 270, 0);
		}
		return Quaternion.Euler (0, 0, 0);
	}

	/// <summary>
	/// Returns a horizontal axis at right angles to the heading: north (+z) gives +x and east (+x)
	/// gives -z.
	/// </summary>
	public static Vector3 directionToTilt (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return new Vector3 (1, 0, 0);
		} else if (direction == BlockDirection.east) {
			return new Vector3 (0, 0, -1);
		} else if (direction == BlockDirection.south) {
			return new Vector3 (-1, 0, 0);
		} else if (direction == BlockDirection.west) {
			return new Vector3 (0, 0, 1);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// North returns value unchanged. The other headings swap or negate x and z and set y to 0; for
	/// example, (1,0,2) with east gives (-2,0,1).
	/// </summary>
	public static Vector3 vector3Rotate (Vector3 value, BlockDirection direction)
	{
		if (direction == BlockDirection.east) {
			return new Vector3 (-value.z, 0, value.x);
		} else if (direction == BlockDirection.south) {
			return new Vector3 (-value.x, 0, -value.z);
		} else if (direction == BlockDirection.west) {
			return new Vector3 (value.z, 0, -value.x);
		}
		return value;
	}

	public static bool isTurnBlock (BlockType type)
	{
		if (type == BlockType.left || type == BlockType.right || type == BlockType.T) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Left and right blocks turn one way every time. A T block picks a side with even odds and
	/// records it in autoTurnDirection. Any other block keeps its direction.
	/// </summary>
	public static BlockDirection autoTurn (Block block)
	{
		if (block.type == BlockType.left) {
			return Helper.turnLeft (block.direction);
		} else if (block.type == BlockType.right) {
			return Helper.turnRight (block.direction);
		} else if (block.type == BlockType.T) {
			if (Helper.random.NextDouble () > 0.5) {
				Helper.autoTurnDirection = Constants.LEFT;
				return Helper.turnLeft (block.direction);
			} else {
				Helper.autoTurnDirection = Constants.RIGHT;
				return Helper.turnRight (block.direction);
			}
		}
		return block.direction;
	}

	/// <summary>
	/// A T block accepts either side turn. Going straight or reversing is false, and non-turn types
	/// are always false.
	/// </summary>
	public static bool turnCorrect (BlockDirection direction, BlockType type, BlockDirection bDirection)
	{
		if (type == BlockType.left) {
			return direction == Helper.turnLeft (bDirection);
		} else if (type == BlockType.right) {
			return direction == Helper.turnRight (bDirection);
		} else if (type == BlockType.T) {
			return direction == Helper.turnLeft (bDirection)
			|| direction == Helper.turnRight (bDirection);
		}
		return false;
	}

	/// <summary>
	/// Tilts the runner by -80° about x while keeping the yaw of the heading.
	/// </summary>
	public static Quaternion directionToSlide (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return Quaternion.Euler (-80, 0, 0);
		} else if (direction == BlockDirection.east) {
			return Quaternion.Euler (-80, 90, 0);
		} else if (direction == BlockDirection.south) {
			return Quaternion.Euler (-80, 180, 0);
		} else if (direction == BlockDirection.west) {
			return Quaternion.Euler (-80, 270, 0);
		}
		return Quaternion.Euler (0, 0, 0);
	}

	public static Quaternion directionToMagnetRotate (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return Quaternion.Euler (0, 0, 0);
		} else if (direction == BlockDirection.east) {
			return Quaternion.Euler (0, 90, 0);
		} else if (direction == BlockDirection.south) {
			return Quaternion.Euler (0, 180, 0);
		} else if (direction == BlockDirection.west) {
			return Quaternion.Euler (0, 270, 0);
		}
		return Quaternion.Euler (0, 0, 0);
	}

	/// <summary>
	/// Adds 180° to the heading's yaw, so the model faces back toward the runner's approach.
	/// </summary>
	public static Quaternion directionToInvincibleRotate (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return Quaternion.Euler (0, 180, 0);
		} else if (direction == BlockDirection.east) {
			return Quaternion.Euler (0, 270, 0);
		} else if (direction == BlockDirection.south) {
			return Quaternion.Euler (0, 0, 0);
		} else if (direction == BlockDirection.west) {
			return Quaternion.Euler (0, 90, 0);
		}
		return Quaternion.Euler (0, 0, 0);
	}

	public static Quaternion decoRotation (BlockDirection direction)
	{
		// The direction is ignored; each of the four quarter turns has a 0.25 chance.
		double d = random.NextDouble ();
		if (d < 0.25) {
			return Quaternion.Euler (0, 0, 0);
		} else if (d < 0.50) {
			return Quaternion.Euler (0, 90, 0);
		} else if (d < 0.75) {
			return Quaternion.Euler (0, 180, 0);
		} else {
			return Quaternion.Euler (0, 270, 0);
		}
	}

	/// <summary>
	/// Every named direction gives (1,0,0); any other value gives zero.
	/// </summary>
	public static Vector3 deadRotation (BlockDirection direction)
	{
		if (direction == BlockDirection.north) {
			return new Vector3 (1, 0, 0);
		} else if (direction == BlockDirection.east) {
			return new Vector3 (1, 0, 0);
		} else if (direction == BlockDirection.south) {
			return new Vector3 (1, 0, 0);
		} else if (direction == BlockDirection.west) {
			return new Vector3 (1, 0, 0);
		}
		return Vector3.zero;
	}
}
