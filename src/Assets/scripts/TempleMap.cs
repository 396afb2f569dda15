/*
 * Builds an endless runner track ahead of the runner one block at a time and destroys it behind.
 * Each block is a Block record holding the prefab cells, coins and scenery created for it. On
 * every frame that is not paused or over, Update calls generateMap. generateMap first frees blocks
 * well behind the runner, then adds one block of the current material (temple, stone bridge or
 * wood) while the track ahead is short. Road blocks alternate with trap or turn blocks, and the
 * material changes after a random run length. A shared cursor (currentPosition, currentDirection,
 * currentType, totalLength) is moved by createCellRotate as each cell is placed, so blocks must be
 * built strictly in track order. A T junction builds both three-block branches at once and sets
 * stopForT, which pauses generation until chooseAfterT picks a side.
 */
using UnityEngine;
using System.Collections.Generic;

using System;

public class TempleMap : MonoBehaviour {

	/// <summary>
	/// Scenery prefabs. ruin01_temleGate is placed only at turn blocks by createDecoration; the
	/// other five are gathered into allDecos in Start and picked at random by randomDecoration.
	/// </summary>
	public GameObject ruin01_temleGate;
	public GameObject ruin02_templePillar;
	public GameObject ruin03_templeStone;
	public GameObject ruin04_templeStoneGrass;
	public GameObject tree_single;
	public GameObject tree_stoneRoot;
	public GameObject tree_multiple;
	
	/// <summary>
	/// Log pile set beside single wood turns, lowered to the wood level plus one more unit.
	/// </summary>
	public GameObject woodPile;

	/// <summary>
	/// Trap prefabs. Each is instantiated at the cursor before the block's road cell is laid, so it
	/// sits on that cell rather than on the next one.
	/// </summary>
	public GameObject trap_templeBlock;
	public GameObject trap_cutterV;
	public GameObject trap_cutterH;
	public GameObject trap_woodFoot;
	public GameObject trap_woodFootHalf;
	public GameObject trap_woodHead;
	public GameObject trap_box;
	public GameObject trap_archway;
	
	/// <summary>
	/// Road cell prefabs for each material. createCellRotate keeps temple pieces at height 0 and
	/// lowers stone, bridge and wood pieces by stoneWoodY. The Start, End and ToBridge pieces cap
	/// the ends of gaps and of material seams.
	/// </summary>
	public GameObject road_stone;
	public GameObject road_stoneStart;
	public GameObject road_stoneToBridge;
	public GameObject road_bridgeT;	
	public GameObject road_bridgeRight;
	public GameObject road_bridgeLeft;
	public GameObject road_bridge;
	public GameObject road_bridgeEnd;
	
	public GameObject road_temple;
	public GameObject road_templeMiddleDeco;
	public GameObject road_templeFullDeco;
	public GameObject road_templeHighPillar;
	public GameObject road_templeT;	
	public GameObject road_templeRight;
	public GameObject road_templeLeft;
	public GameObject road_templeStart;
	public GameObject road_templeEdgeEnd;
	public GameObject road_templeEdge;
	public GameObject road_templeCutter;
	public GameObject road_templeEdgeStart;
	
	public GameObject road_wood;
	public GameObject road_woodStart;
	public GameObject road_woodTurnT;
	
	/// <summary>
	/// Random scenery pool of six prefabs. It is filled in Start after initTempleMap, which still
	/// precedes the first Update and so the first randomDecoration call.
	/// </summary>
	private GameObject[] allDecos;
	
	public GameObject coin;
	
	private RunnerController runnerController;
	
	private PowerupController powerupController;
	
	/// <summary>
	/// Running track length, increased by 5 for every cell and passed to each new Block. The Left
	/// and Right copies hold the value reached at the end of each T branch, so chooseAfterT can
	/// continue from the chosen one.
	/// </summary>
	private int totalLength;
	private int totalLengthLeft;
	private int totalLengthRight;

	/// <summary>
	/// currentType names the kind of the next block to build, not the last one built. The generate
	/// methods set it after each block, and the turn builders also use it temporarily.
	/// </summary>
	private BlockMaterial currentMaterial;
	private BlockType currentType;
	
	/// <summary>
	/// Set when a T junction and both of its branches have been built. While it is set, generateMap
	/// adds nothing more, until chooseAfterT clears it.
	/// </summary>
	private bool stopForT;
	
	/// <summary>
	/// Build cursor. createCellRotate advances currentPosition one offset step per cell and turns
	/// currentDirection at left and right turn blocks. The Left and Right positions are where each
	/// T branch ends.
	/// </summary>
	private BlockDirection currentDirection;
	private Vector3 currentPosition;
	private Vector3 currentLeftPosition;
	private Vector3 currentRightPosition;

	private System.Random random;
	
	/// <summary>
	/// Run counters and their random thresholds. A threshold of 0 means it has not been rolled yet;
	/// it is rolled after the next block and reset to 0 when it is used up. materialLength counts
	/// toward a material switch, and straightLength counts toward the next turn.
	/// </summary>
	private int materialLength;
	private int straightLength;
	private int materialChangeLength;
	private int straightChangeLength;

	/// <summary>
	/// Live blocks keyed by Block index. blocksLeft holds the left branch of a pending T under the
	/// same indices the right branch uses in blocks, so chooseAfterT can swap them key by key.
	/// </summary>
	public Dictionary<int, Block> blocks;
	public Dictionary<int, Block> blocksLeft;
	
	/// <summary>
	/// startBlockIndex is the oldest index not yet destroyed. endBlockIndex is the index of the
	/// last block built, which generateMap compares with the runner's block to decide whether more
	/// track is needed.
	/// </summary>
	private int startBlockIndex;
	private int endBlockIndex;
	
	/// <summary>
	/// Candidate kinds for the block after a road. The value drawn from turnTrap only routes to the
	/// turn builder, which rolls its own left, right or T.
	/// </summary>
	private List<BlockType> straightTrap;
	private List<BlockType> turnTrap;

	/// <summary>
	/// Height offset for stone, bridge and wood pieces relative to temple pieces at 0. Seams
	/// between materials are built from one piece at each height.
	/// </summary>
	public static readonly float stoneWoodY = -3f;

	// Use this for initialization
	void Start () {
		// Must run before allDecos is filled and before the first Update, because it creates the
		// dictionaries, lists and random source that generation reads.
		initTempleMap();

		allDecos = new GameObject[]{ruin02_templePillar, ruin03_templeStone, 
			ruin04_templeStoneGrass, tree_single, tree_multiple, tree_stoneRoot};
	}
	
	// Update is called once per frame
	void Update () {
		// While the game is over or paused the track is neither extended nor trimmed.
		if (runnerController.gameStatus == GameStatus.over ||
		    runnerController.gameStatus == GameStatus.pause) {
			return;
		}

		generateMap();
	}
	
	/// <summary>
	/// Requires one object tagged Constants.Runner_tag that carries both controllers.
	/// FindGameObjectWithTag returns null when no object has the tag, and runner.GetComponent would
	/// then throw.
	/// </summary>
	private void initTempleMap() {
		GameObject runner = GameObject.FindGameObjectWithTag(Constants.Runner_tag);
		runnerController = runner.GetComponent<RunnerController>();
		powerupController = runner.GetComponent<PowerupController>();
		
		totalLength = 0;
		totalLengthLeft = 0;
		totalLengthRight = 0;
		
		currentMaterial = BlockMaterial.temple;
		currentType = BlockType.road;
		
		stopForT = false;
		
		currentDirection = BlockDirection.north;
		// Generation starts 5 units along z with the cursor facing north and the first block a
		// temple road.
		currentPosition = new Vector3(0, 0, 5);
		currentLeftPosition = Vector3.zero;
		currentRightPosition = Vector3.zero;
		
		random = new System.Random();
		
		materialLength = 0;
		straightLength = 0;
		materialChangeLength = 0;
		straightChangeLength = 0;
		
		blocks = new Dictionary<int, Block>();
		blocksLeft = new Dictionary<int, Block>();
		startBlockIndex = 0;
		endBlockIndex = 0;
		
		// Nine straight trap kinds, so each is equally likely when drawn with random.Next(0,
		// Count).
		BlockType[] straight = new BlockType[]{BlockType.gap, BlockType.leftEdge, BlockType.rightEdge, 
			BlockType.leftWoodFoot, BlockType.rightWoodFoot, BlockType.woodFoot, BlockType.stoneFoot, 
			BlockType.head, BlockType.spinCut};
		straightTrap = new List<BlockType>();
		straightTrap.AddRange(straight);
		
		turnTrap = new List<BlockType>();
		turnTrap.Add(BlockType.left);
		turnTrap.Add(BlockType.right);
		turnTrap.Add(BlockType.T);
	}
	
	public void generateMap() {
		// Trimming runs before the early returns below, so old blocks are freed even on frames
		// that add nothing.
		destroyBlocks();
		
		// && binds tighter than ||, so this reads (runner has a block && at least 10 blocks ahead)
		// || more than 12 blocks stored. Example: runner on block 5 with endBlockIndex 14 gives a
		// gap of 9, so one more block is built unless 13 or more blocks are stored.
		if (runnerController.runnerBlock != null && 
		    endBlockIndex - runnerController.runnerBlock.index >= 10 || blocks.Count > 12) {
			return;
		}
		
		// Nothing is built beyond a T until the runner picks a side.
		if (stopForT) {
			return;
		}
		
		// Any material other than temple or stone, including wood, goes to generateWood.
		if (currentMaterial == BlockMaterial.temple) {
			generateTemple();
		} else if (currentMaterial == BlockMaterial.stone) {
			generateStone();
		} else {
			generateWood();
		}

		// The threshold is rolled once per material run, measured in track units (5 per cell).
		// Temple runs last 700 to 899 units, stone and wood runs 300 to 499. For example, a roll
		// of 0.25 on temple gives 700 + 50 = 750.
		if (materialChangeLength == 0) {
			if (currentMaterial == BlockMaterial.temple) {
				materialChangeLength = (int)(700 + 200 * random.NextDouble());
			} else {
				materialChangeLength = (int)(300 + 200 * random.NextDouble());
			}
		}
		
		// currentType is not road only right after a road block was built, so a seam always
		// follows a road and never a trap or turn. The seam block is built at the cursor, and the
		// type is reset to road so the new material starts with a road.
		if (materialLength >= materialChangeLength && 
			currentType != BlockType.road && !stopForT) {
			if (currentMaterial == BlockMaterial.temple) {
				// Temple switches to wood or stone bridge with roughly even odds. Wood and stone
				// always return to temple, so two non-temple runs never meet.
				if (random.NextDouble() > 0.5f) {
					generateTempleToWood(currentPosition, currentDirection);
					currentMaterial = BlockMaterial.wood;
				} else {
					generateTempleToStoneBridge(currentPosition, currentDirection);
					currentMaterial = BlockMaterial.stone;
				}
			} else if (currentMaterial == BlockMaterial.wood) {
				generateWoodToTemple(currentPosition, currentDirection);
				currentMaterial = BlockMaterial.temple;
			} else if (currentMaterial == BlockMaterial.stone) {
				generateStoneBridgeToTemple(currentPosition, currentDirection);
				currentMaterial = BlockMaterial.temple;
			}
			
			materialLength = 0;
			materialChangeLength = 0;
			currentType = BlockType.road;
		}
	}
	
	/// <summary>
	/// Builds one temple block of kind currentType. It then updates the run counters and chooses
	/// the next kind: after a road comes a turn once the straight run reaches its threshold,
	/// otherwise a straight trap, and after anything else comes a road.
	/// </summary>
	private void generateTemple() {
		Block block;
		
		if (currentType == BlockType.road) {
			block = generateTempleRoad(currentPosition, currentDirection);
			// Only road blocks are offered to the powerup controller.
			powerupController.generate(block);
			
			straightLength += block.length;
		} else if (currentType == BlockType.left || 
		           currentType == BlockType.right || currentType == BlockType.T) {
			// A turn ends the straight run, so both the count and its threshold restart. The new
			// threshold is rolled a few lines below.
			block = generateTempleTurn(currentPosition, currentDirection);
			
			straightLength = 0;
			straightChangeLength = 0;
		} else {
			block = generateTempleStraightTrap(currentPosition, currentDirection);

			straightLength += block.length;
		}

		// Skipped after a T, because the T builder already decorated the junction and both
		// branches itself.
		if (!stopForT) {
			createCoins(block);
			createDecoration(block);
		}
		// After a T, block is the last right-branch block, whose index matches the last
		// left-branch block.
		endBlockIndex = block.index;
		materialLength += block.length;
		
		if (straightChangeLength == 0) {
			// The straight run lasts 30 to 69 units. Example: a roll of 0.5 gives 30 + 20 = 50, so
			// a turn is drawn once straightLength reaches 50, which is about three or four
			// road-and-trap pairs.
			straightChangeLength = (int)(30 + 40 * random.NextDouble());
		}

		// Example: road (length 10) makes straightLength 45, which is below 50, so a straight trap
		// is drawn next; the following road takes it past 50, so a turn is drawn after that road.
		if (currentType == BlockType.road) {
			if (straightLength >= straightChangeLength) {
				currentType = turnTrap[random.Next(0, turnTrap.Count)];
			} else {
				currentType = straightTrap[random.Next(0, straightTrap.Count)];
			}
		} else {
			currentType = BlockType.road;
		}
	}
	
	/// <summary>
	/// Dispatches on currentType to the builder for that trap family. The left and right variants
	/// share one builder, which decides the side itself.
	/// </summary>
	private Block generateTempleStraightTrap(Vector3 position, BlockDirection direction) {
		Block block;
		
		if (currentType == BlockType.gap) {
			block = generateTempleGap(position, direction);
		} else if (currentType == BlockType.leftEdge ||
		           currentType == BlockType.rightEdge) {
			block = generateTempleEdge(position, direction);
		} else if (currentType == BlockType.leftWoodFoot ||
		           currentType == BlockType.rightWoodFoot ||
		           currentType == BlockType.woodFoot || 
		           currentType == BlockType.stoneFoot) {
			block = generateTempleFoot(position, direction);
		} else if (currentType == BlockType.head) {
			block = generateTempleHead(position, direction);
		} else if (currentType == BlockType.spinCut) {
			block = generateTempleCutter(position, direction);
		} else {
			// Reached if currentType is not one of the straightTrap kinds, for example when it
			// still holds road or a turn kind.
			throw new Exception("error temple block type");
		}
		
		return block;
	}
	
	/// <summary>
	/// Same road/turn/trap cycle as generateTemple, but on wood the only straight traps are a gap
	/// or a box, chosen here with roughly even odds.
	/// </summary>
	private void generateWood() {
		Block block;
		
		if (currentType == BlockType.road) {
			block = generateWoodRoad(currentPosition, currentDirection);
			powerupController.generate(block);
			
			straightLength += block.length;
		} else if (currentType == BlockType.left || 
		           currentType == BlockType.right || currentType == BlockType.T) {
			block = generateWoodTurn(currentPosition, currentDirection);
			
			straightLength = 0;
			straightChangeLength = 0;
		} else {
			if (random.NextDouble() < 0.5f) {
				block = generateWoodGap(currentPosition, currentDirection);
			} else {
				block = generateWoodBox(currentPosition, currentDirection);
			}

			straightLength += block.length;
		}
		
		if (!stopForT) {
			createCoins(block);
			createDecoration(block);
		}
		endBlockIndex = block.index;
		materialLength += block.length;

		if (straightChangeLength == 0) {
			straightChangeLength = (int)(30 + 40 * random.NextDouble());
		}
		
		if (currentType == BlockType.road) {
			if (straightLength >= straightChangeLength) {
				currentType = turnTrap[random.Next(0, turnTrap.Count)];
			} else {
				// Any non-turn value works here, since the trap branch above ignores it and rolls
				// gap or box. gap only keeps the type from reading as road.
				currentType = BlockType.gap;
			}
		} else {
			currentType = BlockType.road;
		}
	}
	
	/// <summary>
	/// Same cycle on the stone bridge. Each bridge road is followed at once by a lowered stone sub
	/// road, and the traps are bridge gaps.
	/// </summary>
	private void generateStone() {
		Block block;
		
		if (currentType == BlockType.road) {
			block = generateStoneBridgeRoad(currentPosition, currentDirection);
			// Bridge road blocks always receive coins, because createCoins creates them
			// unconditionally for stoneBridge roads.
			createCoins(block);
			createDecoration(block);

			powerupController.generate(block);
			
			straightLength += block.length;

			// block now refers to the sub road's closing block. Its length is added here four
			// times and once more at the end, so a closing block of 10 adds 50. The bridge road
			// itself adds only to straightLength.
			block = generateStoneSubRoad();
			materialLength += block.length * 4;
		} else if (currentType == BlockType.left || 
		           currentType == BlockType.right || currentType == BlockType.T) {
			block = generateStoneBridgeTurn(currentPosition, currentDirection);
			
			straightLength = 0;
			straightChangeLength = 0;

			// stopForT is set only when a T was built, which decorated itself.
			if (!stopForT) {
				createDecoration(block);
			}
		} else {
			block = generateStoneBridgeGap(currentPosition, currentDirection);
			
			straightLength += block.length;

			createDecoration(block);
		}
		
		// After a road this is the sub road's closing block, so the runner-distance check in
		// generateMap counts the sub road's blocks too.
		endBlockIndex = block.index;
		materialLength += block.length;
		
		if (straightChangeLength == 0) {
			straightChangeLength = (int)(30 + 40 * random.NextDouble());
		}
		
		if (currentType == BlockType.road) {
			if (straightLength >= straightChangeLength) {
				currentType = turnTrap[random.Next(0, turnTrap.Count)];
			} else {
				currentType = BlockType.gap;
			}
		} else {
			currentType = BlockType.road;
		}
	}
	
	/// <summary>
	/// Resumes generation after a T. turn is compared with Constants.LEFT, and any other value
	/// takes the right branch. The cursor and totalLength jump to the end of the chosen branch, and
	/// direction becomes the new heading.
	/// </summary>
	public void chooseAfterT(string turn, BlockDirection direction) {
		if (turn == Constants.LEFT) {
			currentPosition = currentLeftPosition;
			totalLength = totalLengthLeft;

			// Assumes the runner is on the T block. The three blocks after it, at indices T+1 to
			// T+3, are the two branches built under shared indices.
			int currentIndex = runnerController.runnerBlock.index;
			for (int i = currentIndex+1; i < currentIndex+4; i++) {
				// Swaps each left-branch block into blocks and the right-branch one into
				// blocksLeft, so blocks always describes the path being run. Any missing key makes
				// the dictionary indexer throw.
				Block left = blocks[i];
				blocks.Remove(i);
				blocks.Add(i, blocksLeft[i]);
				blocksLeft.Remove(i);
				blocksLeft.Add(i, left);
			}
		} else {
			currentPosition = currentRightPosition;
			totalLength = totalLengthRight;
		}
		
		currentDirection = direction;

		// Each branch ended with a road, so the next block is a trap. On wood and stone, gap
		// stands for the material's trap step.
		if (currentMaterial == BlockMaterial.temple) {
			currentType = straightTrap[random.Next(0, straightTrap.Count)];
		} else {
			currentType = BlockType.gap;
		}
		
		// Clearing the flag lets the next generateMap call add blocks again.
		stopForT = false;
	}

	/// <summary>
	/// Optionally lays a line of coins along a block. Whether coins appear, and whether the line is
	/// shifted sideways, depends on the block's material and type. All coins are recorded in
	/// block.coins so destroyBlocks can remove them.
	/// </summary>
	private void createCoins(Block block) {
		BlockDirection direction = block.direction;
		BlockType type = block.type;
		BlockMaterial material = block.material;
		
		Vector3 tilt = Vector3.zero;
		float diff = 1.2f;
		
		bool create = false;
		if (material == BlockMaterial.stone || material == BlockMaterial.stoneBridge) {
			// NextDouble is below 1, so this test always passes: stone and bridge roads always get
			// centred coins.
			if (type == BlockType.road && random.NextDouble() < 1 * 1.3f) {
				create = true;
			}
		}
		
		if (material == BlockMaterial.temple || material == BlockMaterial.wood) {
			// Temple and wood roads get coins 40% of the time. In 60% of those cases the line is
			// moved to a random side by 1.2 times the tilt vector.
			if (type == BlockType.road && random.NextDouble() < 0.4f * 1) {
				create = true;
				if (random.NextDouble() > 0.4f) {
					tilt = Helper.directionToTilt(direction);
					tilt *= random.NextDouble() < 0.5 ? diff : -diff;
				}
			}
			
			// Edge blocks get coins half the time, moved toward the side that still has floor: a
			// left edge moves them by negative diff and a right edge by positive diff.
			if (type == BlockType.leftEdge || type == BlockType.rightEdge) {
				if (random.NextDouble() < 0.5f) {
					create = true;
					
					tilt = Helper.directionToTilt(direction);
					tilt *= type == BlockType.leftEdge ? -diff: diff;
				}
			}
		}
		
		if (create) {
			// Coins are spaced one third of a cell step apart, starting one third step behind the
			// block origin and raised one unit.
			Vector3 offset = Helper.directionToOffset(direction) / 3;
			Vector3 coinPosition = block.origin - Helper.directionToOffset(direction) / 3;
			
			// Integer division is done first: a block of length 15 (three cells) gives 15 / 5 * 3
			// = 9 coins, and a length of 12 would still give 6.
			int coinTotal = block.length / 5 * 3;
			for (int i = 0; i < coinTotal; i++) {
				GameObject coinObj = Instantiate(coin, coinPosition + Vector3.up + tilt, 
				                                 Helper.directionToRotate(direction));
				coinObj.AddComponent<CoinController>();
				
				block.coins.Add(coinObj);
				
				coinPosition += offset;
			}
		}
	}

	/// <summary>
	/// Scatters random scenery around a block and records it in block.decos. Turn blocks get rings
	/// of scenery ahead and to both sides, plus a chance of a gate. Straight blocks of two or more
	/// cells get up to three items on each side, shifted along the track.
	/// </summary>
	private void createDecoration(Block block) {
		BlockDirection direction = block.direction;
		BlockType type = block.type;
		
		Vector3 position = Vector3.zero;
		
		// Each distance below is a base plus up to 1 extra, in units of the direction offset.
		// Ahead items sit at 2.5, 4, 6 and 10 steps, with chances of 80%, 40%, 60% and 80%.
		if (type == BlockType.left ||
		    type == BlockType.right ||
		    type == BlockType.T) {
			if (random.NextDouble() < 0.8) {
				position = Helper.directionToOffset(direction);
				randomDecoration(block, block.origin + position * (float)(2.5 + random.NextDouble()));
			}
			if (random.NextDouble() < 0.4) {
				position = Helper.directionToOffset(direction);
				randomDecoration(block, block.origin + position * (float)(4 + random.NextDouble()));
			}
			if (random.NextDouble() < 0.6) {
				position = Helper.directionToOffset(direction);
				randomDecoration(block, block.origin + position * (float)(6 + random.NextDouble()));
			}
			if (random.NextDouble() < 0.8) {
				position = Helper.directionToOffset(direction);
				randomDecoration(block, block.origin + position * (float)(10 + random.NextDouble()));
			}

			// Four items to the right, each combining a forward distance with a sideways distance
			// (2.5/1.5, 4/2.5, 6/4, 9/3 steps).
			if (random.NextDouble() < 0.8) {
				position = Helper.directionToOffset(direction);
				Vector3 rightPosition = block.origin + position * (float)(2.5 + random.NextDouble());
				rightPosition += Helper.directionToOffset(Helper.turnRight(direction)) * (float)(1.5 + random.NextDouble());
				randomDecoration(block, rightPosition);
			}
			
			if (random.NextDouble() < 0.6) {
				position = Helper.directionToOffset(direction);
				Vector3 rightPosition = block.origin + position * (float)(4 + random.NextDouble());
				rightPosition += Helper.directionToOffset(Helper.turnRight(direction)) * (float)(2.5 + random.NextDouble());
				randomDecoration(block, rightPosition);
			}
			
			if (random.NextDouble() < 0.6) {
				position = Helper.directionToOffset(direction);
				Vector3 rightPosition = block.origin + position * (float)(6 + random.NextDouble());
				rightPosition += Helper.directionToOffset(Helper.turnRight(direction)) * (float)(4 + random.NextDouble());
				randomDecoration(block, rightPosition);
			}
			
			if (random.NextDouble() < 0.8) {
				position = Helper.directionToOffset(direction);
				Vector3 rightPosition = block.origin + position * (float)(9 + random.NextDouble());
				rightPosition += Helper.directionToOffset(Helper.turnRight(direction)) * (float)(3 + random.NextDouble());
				randomDecoration(block, rightPosition);
			}
			
			// The same four placements mirrored to the left.
			if (random.NextDouble() < 0.8) {
				position = Helper.directionToOffset(direction);
				Vector3 leftPosition = block.origin + position * (float)(2.5 + random.NextDouble());
				leftPosition += Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(1.5 + random.NextDouble());
				randomDecoration(block, leftPosition);
			}
			
			if (random.NextDouble() < 0.6) {
				position = Helper.directionToOffset(direction);
				Vector3 leftPosition = block.origin + position * (float)(4 + random.NextDouble());
				leftPosition += Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(2.5 + random.NextDouble());
				randomDecoration(block, leftPosition);
			}
			
			if (random.NextDouble() < 0.6) {
				position = Helper.directionToOffset(direction);
				Vector3 leftPosition = block.origin + position * (float)(6 + random.NextDouble());
				leftPosition += Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(4 + random.NextDouble());
				randomDecoration(block, leftPosition);
			}
			
			if (random.NextDouble() < 0.8) {
				position = Helper.directionToOffset(direction);
				Vector3 leftPosition = block.origin + position * (float)(9 + random.NextDouble());
				leftPosition += Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(3 + random.NextDouble());
				randomDecoration(block, leftPosition);
			}

			// Half the time a gate is placed 5 to 6 steps ahead. Its height is forced to 0, which
			// is temple ground level, and it is scaled to 1.5.
			if (random.NextDouble() < 0.5) {
				position = Helper.directionToOffset(direction);
				Vector3 gatePosition = block.origin + position * (float)(5 + random.NextDouble());
				gatePosition.y = 0;
				
				GameObject gate = Instantiate(ruin01_temleGate, gatePosition, Helper.decoRotation(block.direction));
				gate.transform.localScale = Vector3.one * 1.5f;
				block.decos.Add(gate);
			}
		} else {
			// Single-cell blocks (length 5) get no scenery.
			if (block.length >= 10) {
				// Base shift is back along the track by length/10 steps, for example 1.5 steps for
				// a length of 15. Right after a turn it becomes forward by length/5 (3 steps), and
				// two blocks after a turn forward by length/10.
				Vector3 distance = -Helper.directionToOffset(direction) * block.length / 10;
				if (blocks.ContainsKey(block.index - 1) &&
				    Helper.isTurnBlock(blocks[block.index-1].type)) {
					distance = Helper.directionToOffset(direction) * block.length / 5;
				} else if (blocks.ContainsKey(block.index - 2) &&
				           Helper.isTurnBlock(blocks[block.index-2].type)) {
					distance = Helper.directionToOffset(direction) * block.length / 10;
				}

				if (random.NextDouble() < 0.8) {
					position = block.origin + Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(2 + random.NextDouble()) + distance;
					
					// Each item also moves forward or back along the track by up to one step.
					position += random.NextDouble() < 0.5 ? 
						Helper.directionToOffset(direction) * (float)random.NextDouble() : 
						Helper.directionToOffset(direction) * (float)random.NextDouble() * -1;
					
					randomDecoration(block, position);
				}
				
				if (random.NextDouble() < 0.4) {
					position = block.origin + Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(3.5 + random.NextDouble()) + distance;
					
					position += random.NextDouble() < 0.5 ? 
						Helper.directionToOffset(direction) * (float)random.NextDouble() : 
						Helper.directionToOffset(direction) * (float)random.NextDouble() * -1;
					
					randomDecoration(block, position);
				}
				
				if (random.NextDouble() < 0.6) {
					position = block.origin + Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(5 + random.NextDouble()) + distance;
					
					position += random.NextDouble() < 0.5 ? 
						Helper.directionToOffset(direction) * (float)random.NextDouble() : 
						Helper.directionToOffset(direction) * (float)random.NextDouble() * -1;
					randomDecoration(block, position);
				}
				
				if (random.NextDouble() < 0.8) {
					position = block.origin + Helper.directionToOffset(Helper.turnRight(direction)) * (float)(2 + random.NextDouble()) + distance;

					position += random.NextDouble() < 0.5 ? 
						Helper.directionToOffset(direction) * (float)random.NextDouble() : 
						Helper.directionToOffset(direction) * (float)random.NextDouble() * -1;
					randomDecoration(block, position);
				}
				
				if (random.NextDouble() < 0.4) {
					position = block.origin + Helper.directionToOffset(Helper.turnRight(direction)) * (float)(3.5 + random.NextDouble()) + distance;

					position += random.NextDouble() < 0.5 ? 
						Helper.directionToOffset(direction) * (float)random.NextDouble() : 
						Helper.directionToOffset(direction) * (float)random.NextDouble() * -1;

					randomDecoration(block, position);
				}
				
				if (random.NextDouble() < 0.6) {
					position = block.origin + Helper.directionToOffset(Helper.turnRight(direction)) * (float)(5 + random.NextDouble()) + distance;

					position += random.NextDouble() < 0.5 ? 
						Helper.directionToOffset(direction) * (float)random.NextDouble() : 
						Helper.directionToOffset(direction) * (float)random.NextDouble() * -1;

					randomDecoration(block, position);
				}
			}
		}
	}
	
	/// <summary>
	/// Places one random prefab from allDecos 5 units below ground at the given x and z, facing by
	/// the block direction, scaled 1 to 2, and records it in block.decos.
	/// </summary>
	private void randomDecoration(Block block, Vector3 position) {
		position.y = -5;
		GameObject deco = Instantiate(allDecos[random.Next(0, allDecos.Length)], position, 
		                              Helper.decoRotation(block.direction));
		
		deco.transform.localScale = Vector3.one * (float)(1 + random.NextDouble());
		
		block.decos.Add(deco);
	}
	
	/// <summary>
	/// Frees every block more than two behind the runner. Keys are removed from startBlockIndex up
	/// to runner index minus 3, including the matching blocksLeft entries from an abandoned T
	/// branch.
	/// </summary>
	private void destroyBlocks() {
		if (runnerController.runnerBlock != null &&
		   runnerController.runnerBlock.index - startBlockIndex > 2) {
			
			int minIndex = startBlockIndex;
			// Example: startBlockIndex 0 and runner on block 5 gives 5 > 2, so blocks 0, 1 and 2
			// are destroyed and startBlockIndex becomes 3.
			int maxIndex = runnerController.runnerBlock.index - 2;
			
			for (int i = minIndex; i < maxIndex; i++) {
				powerupController.destroy(blocks[i]);
				
				foreach (GameObject cell in blocks[i].cells) {
					Destroy(cell);
				}
				
				foreach (GameObject coin in blocks[i].coins) {
					// Coins and scenery are null-checked because Unity's overloaded null test is
					// true for objects already destroyed.
					if (coin != null) {
						Destroy(coin);
					}
				}

				foreach (GameObject deco in blocks[i].decos) {
					if (deco != null) {
						Destroy(deco);
					}
				}
				
				blocks.Remove(i);
				
				// Only indices that were part of a T branch have an entry here.
				if (blocksLeft.ContainsKey(i)) {
					powerupController.destroy(blocksLeft[i]);
					
					foreach (GameObject cell in blocksLeft[i].cells) {
						Destroy(cell);
					}
					
					foreach (GameObject coin in blocksLeft[i].coins) {
						if (coin != null) {
							Destroy(coin);
						}
					}
					
					foreach (GameObject deco in blocksLeft[i].decos) {
						if (deco != null) {
							Destroy(deco);
						}
					}
					
					blocksLeft.Remove(i);
				}
			}
			
			// The next pass resumes from the first block kept.
			startBlockIndex = maxIndex;
		}
	}

	/// <summary>
	/// Destroys the first object tagged "start", independent of the generated blocks.
	/// </summary>
	public void destroyStartBlocks() {
		GameObject startBlocks = GameObject.FindGameObjectWithTag("start");
		Destroy(startBlocks);
	}
	
	/// <summary>
	/// A temple road of 1 or 2 plain cells plus one closing cell, so its length is 10 or 15.
	/// createCell moves the cursor past each cell.
	/// </summary>
	private Block generateTempleRoad(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.temple, BlockType.road, direction, position, totalLength);
		blocks.Add(block.index, block);

		int count = random.Next(1, 3);
		for (int i = 0; i < count; i++) {
			createCell(block, road_temple, currentPosition, direction);
		}
		
		// The closing cell is plain 60% of the time, middle-decorated 20% (p from 0.6 to 0.8) and
		// fully decorated 20%.
		double p = random.NextDouble();
		GameObject road = road_temple;
		if (p > 0.6) {
			if (p < 0.8) {
				road = road_templeMiddleDeco;
			} else {
				road = road_templeFullDeco;
			}
		}
		
		createCell(block, road, currentPosition, direction);

		return block;
	}
	
	/// <summary>
	/// Three cells, length 15: a reversed start piece, an empty cell that only advances the cursor,
	/// and a forward start piece on the far side.
	/// </summary>
	private Block generateTempleGap(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.temple, BlockType.gap, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCellOpposite(block, road_templeStart, currentPosition, direction);
		createCell(block, null, currentPosition, direction);
		createCell(block, road_templeStart,currentPosition, direction);
		
		return block;
	}
	
	/// <summary>
	/// The side is rolled here regardless of which edge kind was drawn, and the block's type
	/// records the rolled side. Each edge has 1 to 4 middle pieces between its end pieces, so its
	/// length is 15 to 30.
	/// </summary>
	private Block generateTempleEdge(Vector3 position, BlockDirection direction) {
		Block block;
		
		if (random.NextDouble() < 0.5f) {
			block = new Block(BlockMaterial.temple, BlockType.rightEdge, direction, position, totalLength);
			blocks.Add(block.index, block);
			
			createCellOpposite(block, road_templeEdgeEnd, currentPosition, direction);
			
			int edgeNum = random.Next(1, 5);
			while(edgeNum-- > 0) {
				createCellOpposite(block, road_templeEdge, currentPosition, direction);
			}
			
			createCellOpposite(block, road_templeEdgeStart, currentPosition, direction);
		} else {
			block = new Block(BlockMaterial.temple, BlockType.leftEdge, direction, position, totalLength);
			blocks.Add(block.index, block);
			
			createCell(block, road_templeEdgeStart,currentPosition, direction);
			
			int edgeNum = random.Next(1, 5);
			while(edgeNum-- > 0) {
				createCell(block, road_templeEdge, currentPosition, direction);
			}
			
			createCell(block, road_templeEdgeEnd, currentPosition, direction);
		}
		
		return block;
	}
	
	/// <summary>
	/// Rolls one of four foot traps: stone block 30% (p &lt; 0.3), left half 20%, right half 20%,
	/// full wood 30%. Each is a one-cell block of length 5 with the trap on that cell.
	/// </summary>
	private Block generateTempleFoot(Vector3 position, BlockDirection direction) {
		Block block;
		double p = random.NextDouble();
		if (p < 0.3) {
			block = new Block(BlockMaterial.temple, BlockType.stoneFoot, direction, position, totalLength);
			blocks.Add(block.index, block);

			// Placed before createCell advances the cursor, so the trap shares the road cell's
			// position.
			GameObject trap = Instantiate(trap_templeBlock, 
			                              currentPosition, 
			                              Helper.directionToRotate(direction));
			block.cells.Add(trap);
			
			createCell(block, road_temple, currentPosition, direction);
		} else if (p < 0.5) {
			block = new Block(BlockMaterial.temple, BlockType.leftWoodFoot, direction, position, totalLength);
			blocks.Add(block.index, block);
			
			// The half-width log is set half a step toward its side. The left one is rotated to
			// face backwards, the right one faces forwards.
			Vector3 offset = Helper.directionToOffset(Helper.turnLeft(direction)) / 2;
			
			GameObject trap = Instantiate(trap_woodFootHalf,
			                              currentPosition + offset,
			                              Helper.directionToRotate(Helper.oppositeDirection(direction)));
			block.cells.Add(trap);
			
			createCell(block, road_temple, currentPosition, direction);
		} else if (p < 0.7) {
			block = new Block(BlockMaterial.temple, BlockType.rightWoodFoot, direction, position, totalLength);
			blocks.Add(block.index, block);
			
			Vector3 offset = Helper.directionToOffset(Helper.turnRight(direction)) / 2;
			
			GameObject trap = Instantiate(trap_woodFootHalf,
			                              currentPosition + offset,
			                              Helper.directionToRotate(direction));
			block.cells.Add(trap);
			
			createCell(block, road_temple, currentPosition, direction);
		} else {
			block = new Block(BlockMaterial.temple, BlockType.woodFoot, direction, position, totalLength);
			blocks.Add(block.index, block);

			// The full log sits a fifth of a step forward facing forward, or one sixth of a step
			// back facing backward, with even odds.
			Vector3 offset = Helper.directionToOffset(direction) / 5;
			if (random.NextDouble() < 0.5) {
				GameObject trap = Instantiate(trap_woodFoot,
				                              currentPosition + offset,
				                              Helper.directionToRotate(direction));
				block.cells.Add(trap);
			} else {
				GameObject trap = Instantiate(trap_woodFoot,
				                              currentPosition - offset /1.2f,
				                              Helper.directionToRotate(Helper.oppositeDirection(direction)));
				block.cells.Add(trap);
			}
				
			createCell(block, road_temple, currentPosition, direction);
		}
		return block;
	}

	/// <summary>
	/// One-cell block with an overhead log trap facing against the direction of travel.
	/// </summary>
	private Block generateTempleHead(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.temple, BlockType.head, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		GameObject trap = Instantiate(trap_woodHead,
		                              currentPosition,
		                              Helper.directionToRotate(Helper.oppositeDirection(direction)));
		block.cells.Add(trap);
		
		createCell(block, road_temple, currentPosition, direction);
		
		return block;
	}
	
	/// <summary>
	/// One-cell block with a vertical cutter set 0.5 below the cursor. CutterRotate is attached to
	/// it here, and it stands on the cutter road piece.
	/// </summary>
	private Block generateTempleCutter(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.temple, BlockType.spinCut, direction, position, totalLength);
		blocks.Add(block.index, block);
			
		GameObject trap = Instantiate(trap_cutterV,
		                              currentPosition + new Vector3(0, -0.5f, 0),
		                              Helper.directionToRotate(direction));
		trap.AddComponent<CutterRotate>();
		block.cells.Add(trap);
		
		createCell(block, road_templeCutter, currentPosition, direction);
		
		return block;
	}
	
	/// <summary>
	/// Rolls left 33%, right 33% or T 34% and writes the result into currentType.
	/// </summary>
	private Block generateTempleTurn(Vector3 position, BlockDirection direction) {
		Block block;
		double p = random.NextDouble();
		if (p < 0.33) {
			block = new Block(BlockMaterial.temple, BlockType.left, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.left;
			
			// Because the block type is left, createCellRotate moves the cursor to the left of
			// this cell and turns currentDirection left.
			createCell(block, road_templeLeft,currentPosition, direction);
		} else if (p < 0.66) {
			block = new Block(BlockMaterial.temple, BlockType.right, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.right;

			createCell(block, road_templeRight,currentPosition, direction);
		} else {
			block = new Block(BlockMaterial.temple, BlockType.T, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.T;
			
			// The T cell is instantiated directly, not through createCell, so the cursor stays on
			// the junction and the length is added by hand below.
			GameObject turnT = Instantiate(road_templeT,
			                               currentPosition,
			                               Helper.directionToRotate(direction));
			block.cells.Add(turnT);
			
			createDecoration(block);
			
			// Adds the junction's 5 units. preLength then captures the distance at the junction
			// for the right branch to restart from.
			totalLength += 5;
			block.length += 5;
			
			// Saving and later restoring Block.currentIndex makes the right branch reuse the index
			// numbers of the left branch, which chooseAfterT and destroyBlocks pair by key.
			int currentIndex = Block.currentIndex;
			int preLength = totalLength;
			
			// Each branch starts one step to its side of the junction, and its blocks run in the
			// turned direction, while currentDirection itself stays unchanged until chooseAfterT.
			Vector3 left = currentPosition + Helper.directionToOffset(Helper.turnLeft(direction));
			Vector3 right = currentPosition + Helper.directionToOffset(Helper.turnRight(direction));
			
			currentPosition = left;
			
			currentType = BlockType.road;
			block = generateTempleRoad(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			// The left branch is road, straight trap, road. Each block is moved from blocks into
			// blocksLeft as soon as it is built.
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);
			
			currentType = straightTrap[random.Next(0, straightTrap.Count)];
			block = generateTempleStraightTrap(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);

			block = generateTempleRoad(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);

			// The left branch's end cursor and length are stored for chooseAfterT. The right
			// branch then restarts from the junction state.
			currentLeftPosition = currentPosition;
			totalLengthLeft = totalLength;
			
			currentPosition = right;
			Block.currentIndex = currentIndex;
			totalLength = preLength;
			
			currentType = BlockType.road;
			block = generateTempleRoad(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			currentType = straightTrap[random.Next(0, straightTrap.Count)];
			block = generateTempleStraightTrap(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			block = generateTempleRoad(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			currentRightPosition = currentPosition;
			totalLengthRight = totalLength;
			
			// The right branch stays in blocks. Generation stops here until the runner chooses a
			// side.
			stopForT = true;
		}
		
		return block;
	}
	
	/// <summary>
	/// A wood road of 2 or 3 cells, length 10 or 15.
	/// </summary>
	private Block generateWoodRoad(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.wood, BlockType.road, direction, position, totalLength);
		blocks.Add(block.index, block);

		int count = random.Next(2, 4);
		for (int i = 0; i < count; i++) {
			createCell(block, road_wood, currentPosition, direction);
		}
		
		return block;
	}

	/// <summary>
	/// Same left/right/T rolls and T-branch layout as the temple turn. Single turns use the
	/// T-shaped wood piece, and each branch is road, gap, road.
	/// </summary>
	private Block generateWoodTurn(Vector3 position, BlockDirection direction) {
		Block block;
		double p = random.NextDouble();
		if (p < 0.33) {
			block = new Block(BlockMaterial.wood, BlockType.left, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.left;

			// The pile goes half a step to the outside of the turn (right of a left turn), at
			// height -1 + stoneWoodY = -4.
			Vector3 distance = Helper.directionToOffset(Helper.turnRight(direction)) / 2 
				+ new Vector3(0,-2,0) / 2 + Vector3.up * stoneWoodY;
			GameObject wood = Instantiate(woodPile,
			                              currentPosition + distance,
			                              Helper.directionToRotate(direction));

			block.cells.Add(wood);
			createCell(block, road_woodTurnT, currentPosition, direction);
		} else if (p < 0.66) {
			block = new Block(BlockMaterial.wood, BlockType.right, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.right;
			
			Vector3 distance = Helper.directionToOffset(Helper.turnLeft(direction)) / 2 
				+ new Vector3(0,-2,0) / 2 + Vector3.up * stoneWoodY;
			GameObject wood = Instantiate(woodPile,
			                              currentPosition + distance,
			                              Helper.directionToRotate(direction));
			
			block.cells.Add(wood);
			createCell(block, road_woodTurnT, currentPosition, direction);
		} else {
			block = new Block(BlockMaterial.wood, BlockType.T, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.T;

			// Set at wood height directly, because it bypasses createCellRotate and its lowering.
			GameObject turnT = Instantiate(road_woodTurnT, 
			                               currentPosition + Vector3.up * stoneWoodY,
			                               Helper.directionToRotate(direction));
			block.cells.Add(turnT);

			createDecoration(block);
			
			totalLength += 5;
			block.length += 5;
			
			int currentIndex = Block.currentIndex;
			int preLength = totalLength;
			
			Vector3 left = currentPosition + Helper.directionToOffset(Helper.turnLeft(direction));
			Vector3 right = currentPosition + Helper.directionToOffset(Helper.turnRight(direction));
			
			// left
			currentPosition = left;
			currentType = BlockType.road;
			
			block = generateWoodRoad(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);
			
			block = generateWoodGap(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);
			
			block = generateWoodRoad(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);
			
			currentLeftPosition = currentPosition;
			totalLengthLeft = totalLength;
			
			// right
			currentPosition = right;
			Block.currentIndex = currentIndex;
			totalLength = preLength;
			currentType = BlockType.road;
			
			block = generateWoodRoad(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			block = generateWoodGap(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			block = generateWoodRoad(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			currentRightPosition = currentPosition;
			totalLengthRight = totalLength;
			
			stopForT = true;
		}
		
		return block;
	}
	
	/// <summary>
	/// Three cells, length 15: reversed start, empty cell, forward start, all lowered to wood
	/// height.
	/// </summary>
	private Block generateWoodGap(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.wood, BlockType.gap, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCellOpposite(block, road_woodStart, currentPosition, direction);
		createCell(block, null, currentPosition, direction);
		createCell(block, road_woodStart, currentPosition, direction);
		
		return block;
	}
	
	/// <summary>
	/// Three wood cells, length 15, with a large box on the middle cell. The box is set 3.2 below
	/// the cursor, turned 60 degrees about y and scaled 2.5.
	/// </summary>
	private Block generateWoodBox(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.wood, BlockType.boxOnWood, direction, position, totalLength);
		blocks.Add(block.index, block);

		createCellOpposite(block, road_wood, currentPosition, direction);
		
		GameObject trap = Instantiate(trap_box,
		                              currentPosition - Vector3.up * 3.2f,
		                              Quaternion.Euler(0f, 60f, 0f));
		trap.transform.localScale = Vector3.one * 2.5f;
		block.cells.Add(trap);
			
		createCell(block, road_wood, currentPosition, direction);
		createCell(block, road_wood, currentPosition, direction);
		
		return block;
	}

	/// <summary>
	/// Opening piece of a stone sub road: the bridge-to-stone piece plus 0 or 1 stone cells, length
	/// 5 or 10.
	/// </summary>
	private Block generateStoneRoadStart(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.stone, BlockType.road, direction, position, totalLength);
		blocks.Add(block.index, block);

		createCell(block, road_stoneToBridge, currentPosition, direction);
		
		int count = random.Next(0, 2);
		for (int i = 0; i < count; i++) {
			createCell(block, road_stone, currentPosition, direction);
		}
		
		return block;
	}
	
	/// <summary>
	/// A stone road of 1 or 2 cells, length 5 or 10.
	/// </summary>
	private Block generateStoneRoad(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.stone, BlockType.road, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		int count = random.Next(1, 3);
		for (int i = 0; i < count; i++) {
			createCell(block, road_stone, currentPosition, direction);
		}
		
		return block;
	}
	
	/// <summary>
	/// Closing piece of a stone sub road: 0 or 1 stone cells, then a reversed bridge piece, so the
	/// bridge continues after it.
	/// </summary>
	private Block generateStoneRoadEnd(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.stone, BlockType.road, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		int count = random.Next(0, 2);
		for (int i = 0; i < count; i++) {
			createCell(block, road_stone, currentPosition, direction);
		}
		
		createCellOpposite(block, road_stoneToBridge, currentPosition, direction);
		
		return block;
	}
	
	/// <summary>
	/// Stone gap: reversed start, empty cell, forward start, length 15.
	/// </summary>
	private Block generateStoneGap(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.stone, BlockType.gap, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCellOpposite(block, road_stoneStart, currentPosition, direction);
		createCell(block, null, currentPosition, direction);
		createCell(block, road_stoneStart, currentPosition, direction);
		
		return block;
	}
	
	/// <summary>
	/// Three stone cells, length 15, with an archway on the middle cell set 6 below the cursor and
	/// scaled 4.5.
	/// </summary>
	private Block generateStoneArchway(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.stone, BlockType.stoneArchway, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCellOpposite(block, road_stone, currentPosition, direction);
		
		GameObject trap = Instantiate(trap_archway,
		                              currentPosition - Vector3.up * 6,
		                              Helper.directionToRotate(block.direction));
		trap.transform.localScale = new Vector3(4.5f, 4.5f, 4.5f);
		block.cells.Add(trap);
		
		createCell(block, road_stone, currentPosition, direction);
		createCell(block, road_stone, currentPosition, direction);
		
		return block;
	}
	
	/// <summary>
	/// Lays a stone detour at the cursor in currentDirection: an opening piece, then 0 to 2 rounds
	/// of (gap or archway, followed by a coined and decorated road), then a closing piece. Only the
	/// closing block is returned to the caller.
	/// </summary>
	private Block generateStoneSubRoad() {
		generateStoneRoadStart(currentPosition, currentDirection);

		Block block;
		int count = random.Next(0, 3);
		for (int i = 0; i < count; i++) {
			if (random.NextDouble() < 0.5) {
				generateStoneGap(currentPosition, currentDirection);
			} else {
				generateStoneArchway(currentPosition, currentDirection);
			}
			
			block = generateStoneRoad(currentPosition, currentDirection);
			createCoins(block);
			createDecoration(block);
		}
		
		block = generateStoneRoadEnd(currentPosition, currentDirection);
		return block;
	}
	
	/// <summary>
	/// Bridge gap: a forward bridge end, an empty cell, and a reversed bridge end facing back
	/// across the gap, length 15.
	/// </summary>
	private Block generateStoneBridgeGap(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.stoneBridge, BlockType.gap, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCell(block, road_bridgeEnd, currentPosition, direction);
		createCell(block, null, currentPosition, direction);
		createCellOpposite(block, road_bridgeEnd, currentPosition, direction);
		
		return block;
	}

	/// <summary>
	/// A bridge road of 2 or 3 cells, length 10 or 15.
	/// </summary>
	private Block generateStoneBridgeRoad(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.stoneBridge, BlockType.road, direction, position, totalLength);
		blocks.Add(block.index, block);

		int count = random.Next(2, 4);
		for (int i = 0; i < count; i++) {
			createCell(block, road_bridge, currentPosition, direction);
		}
		
		return block;
	}
	
	/// <summary>
	/// Same turn logic as the temple and wood versions, with bridge pieces. Each T branch is road,
	/// gap, road.
	/// </summary>
	private Block generateStoneBridgeTurn(Vector3 position, BlockDirection direction) {
		Block block;
		double p = random.NextDouble();
		if (p < 0.33) {
			block = new Block(BlockMaterial.stoneBridge, BlockType.left, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.left;
			
			createCell(block, road_bridgeLeft,currentPosition, direction);
		} else if (p < 0.66) {
			block = new Block(BlockMaterial.stoneBridge, BlockType.right, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.right;

			createCell(block, road_bridgeRight,currentPosition, direction);
		} else {
			block = new Block(BlockMaterial.stoneBridge, BlockType.T, direction, position, totalLength);
			blocks.Add(block.index, block);
			currentType = BlockType.T;
			
			GameObject turnCell = Instantiate(road_bridgeT,
			                                  currentPosition + Vector3.up * stoneWoodY,
			                                  Helper.directionToRotate(direction));
			block.cells.Add(turnCell);
			createDecoration(block);
			
			totalLength += 5;
			block.length += 5;
			
			int currentIndex = Block.currentIndex;
			int preLength = totalLength;
			
			Vector3 left = currentPosition + Helper.directionToOffset(Helper.turnLeft(direction));
			Vector3 right = currentPosition + Helper.directionToOffset(Helper.turnRight(direction));
			
			// left
			currentPosition = left;
			currentType = BlockType.road;
			
			block = generateStoneBridgeRoad(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);
			
			block = generateStoneBridgeGap(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);
			
			block = generateStoneBridgeRoad(currentPosition, Helper.turnLeft(direction));
			createDecoration(block);
			
			blocksLeft.Add(block.index, block);
			blocks.Remove(block.index);
			
			currentLeftPosition = currentPosition;
			totalLengthLeft = totalLength;
			
			// right
			currentPosition = right;
			Block.currentIndex = currentIndex;
			totalLength = preLength;
			currentType = BlockType.road;
			
			block = generateStoneBridgeRoad(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			block = generateStoneBridgeGap(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			block = generateStoneBridgeRoad(currentPosition, Helper.turnRight(direction));
			createDecoration(block);
			
			currentRightPosition = currentPosition;
			totalLengthRight = totalLength;
			
			stopForT = true;
		}
		
		return block;
	}
	
	/// <summary>
	/// Seam from temple to wood, typed as wood material. The temple start piece stays at 0 and the
	/// wood start piece is lowered, with an empty cell between them.
	/// </summary>
	private Block generateTempleToWood(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.wood, BlockType.templeToWood, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCellOpposite(block, road_templeStart, currentPosition, direction);
		createCell(block, null, currentPosition, direction);
		createCell(block, road_woodStart, currentPosition, direction);

		return block;
	}
	
	/// <summary>
	/// Seam from wood to temple. A temple-material block lowers only woodStart and bridgeEnd, so
	/// the wood side drops and the temple side stays level.
	/// </summary>
	private Block generateWoodToTemple(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.temple, BlockType.woodToTemple, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCellOpposite(block, road_woodStart, currentPosition, direction);
		createCell(block, null, currentPosition, direction);
		createCell(block, road_templeStart, currentPosition, direction);		

		return block;
	}
	
	/// <summary>
	/// Seam from temple to stone bridge, with both end pieces reversed. The bridge end is lowered
	/// because the block's material is stoneBridge.
	/// </summary>
	private Block generateTempleToStoneBridge(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.stoneBridge, BlockType.templeToStoneBridge, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCellOpposite(block, road_templeStart, currentPosition, direction);
		createCell(block, null, currentPosition, direction);
		createCellOpposite(block, road_bridgeEnd, currentPosition, direction);

		return block;
	}

	/// <summary>
	/// Seam from stone bridge to temple. The bridge end is lowered and the temple start stays at 0.
	/// </summary>
	private Block generateStoneBridgeToTemple(Vector3 position, BlockDirection direction) {
		Block block = new Block(BlockMaterial.temple, BlockType.stoneBridgeToTemple, direction, position, totalLength);
		blocks.Add(block.index, block);
		
		createCell(block, road_bridgeEnd, currentPosition, direction);
		createCell(block, null, currentPosition, direction);
		createCell(block, road_templeStart, currentPosition, direction);

		return block;
	}
	
	/// <summary>
	/// createCell and createCellOpposite differ only in whether the piece faces the direction of
	/// travel or against it.
	/// </summary>
	private void createCell(Block b, GameObject model, Vector3 p, BlockDirection direction) {
		createCellRotate(b, model, p, direction, 0);
	}
	
	private void createCellOpposite(Block b, GameObject model, Vector3 p, BlockDirection direction) {
		createCellRotate(b, model, p, direction, 180);
	}
	
	/// <summary>
	/// Places model at the cursor, or leaves an empty cell when model is null. It then moves the
	/// cursor one step and adds 5 to both the block's length and totalLength. The placement uses
	/// currentPosition rather than p.
	/// </summary>
	private void createCellRotate(Block b, GameObject model, Vector3 p, BlockDirection direction, int rotate) {
		if (model != null) {
			// Height rule: on temple blocks only woodStart and bridgeEnd drop to stoneWoodY. On
			// stone, bridge and wood blocks everything drops except templeStart. This keeps each
			// piece at its own material's level inside seam blocks.
			Vector3 distance = new Vector3(0, 0, 0);
			if (b.material == BlockMaterial.temple) {
				if (model == road_bridgeEnd || model == road_woodStart) {
					distance = new Vector3(0, stoneWoodY, 0);
				}
			} else if (b.material == BlockMaterial.stone || 
			           b.material == BlockMaterial.stoneBridge || 
			           b.material == BlockMaterial.wood) {
				if (model != road_templeStart) {
					distance = new Vector3(0, stoneWoodY, 0);
				}
			}
			
			GameObject cell;
			// Only 180 reverses the piece; any other value places it facing direction.
			if (rotate == 180) {
				cell = Instantiate(model, currentPosition + distance, 
				                   Helper.directionToRotate(Helper.oppositeDirection(direction)));
			} else {
				cell = Instantiate(model, currentPosition + distance, 
				                   Helper.directionToRotate(direction));
			}
			
			b.cells.Add(cell);
		}
		
		// On left and right turn blocks the cursor steps to that side and the heading turns with
		// it, so later blocks continue in the new direction. T blocks are built without this
		// method and stay put.
		if (b.type == BlockType.left) {
			currentPosition = currentPosition + Helper.directionToOffset(Helper.turnLeft(direction));
			currentDirection = Helper.turnLeft(direction);
		} else if (b.type == BlockType.right) {
			currentPosition = currentPosition + Helper.directionToOffset(Helper.turnRight(direction));
			currentDirection = Helper.turnRight(direction);
		} else {
			currentPosition = currentPosition + Helper.directionToOffset(direction);
		}
		
		// Every cell, empty or not, counts 5 units. Block lengths are therefore multiples of 5,
		// which createCoins and createDecoration rely on.
		b.length += 5;
		totalLength += 5;
	}
}
