/*
 * Describes one segment of the generated track: its material, its kind, its heading, where it
 * starts, and the cell, coin and decoration objects spawned on it. Indices come from a static
 * counter that GameData.reload resets to zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class Block
{
	public static int currentIndex = 0;
	public int index;
	public BlockMaterial material;
	public BlockType type;
	public BlockDirection direction;
	public Vector3 origin;//start position
	public int startLength;//position = origin + direction * startLength
	public int length;//command length
	public List <GameObject> cells;
	public List <GameObject> coins;
	public List <GameObject> decos;

	public Block (BlockMaterial m, BlockType t, BlockDirection d, Vector3 o, int sl)
	{
		// Each new block takes the next index and advances the shared counter.
		index = Block.currentIndex++;
		material = m;
		type = t;
		direction = d;
		origin = o;
		startLength = sl;
		length = 0;
		cells = new List <GameObject> ();
		coins = new List <GameObject> ();
		decos = new List <GameObject> ();
		if (material == BlockMaterial.temple) {
			if (type == BlockType.stoneBridgeToTemple || type == BlockType.woodToTemple) {
				//为了保证铺砌，要置为准确高度
				origin.y = TempleMap.stoneWoodY;
			}
		} else if (material == BlockMaterial.stone
			|| material == BlockMaterial.stoneBridge || material == BlockMaterial.wood) {
			// Blocks that lead from temple to wood or stone bridge keep the y they were given.
			if (type != BlockType.templeToWood && type != BlockType.templeToStoneBridge) {
				//为了保证铺砌，要置为准确高度
				origin.y = TempleMap.stoneWoodY;
			}
		}
	}

	public void log ()
	{
	}

	/// <summary>
	/// Example: with startLength 20 and length 10, a runnerLength of 30 returns true and 30.5
	/// returns false.
	/// </summary>
	public bool isOnBlock (float runnerLength)
	{
		if (runnerLength > this.startLength + this.length) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only left, right and T blocks ask for a turn, once the runner is 2.8 past the start; with
	/// startLength 40 that happens from 42.8 on.
	/// </summary>
	public bool needTurn (float length)
	{
		if (type == BlockType.left || type == BlockType.right || type == BlockType.T) {
			if (length >= this.startLength + 2.8f) {
				return true;
			}
			return false;
		}
		return false;
	}
}
