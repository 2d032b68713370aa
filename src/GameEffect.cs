/*
 * Pre-fills the particle pools of FlyEffectManager before a stage, passing the transform given to
 * the constructor. InitRes always pools the common eat, drop, bomb and line effects, then adds
 * others only when the stage needs them. These are one eat effect per color in play,
 * grid-dependent effects found by scanning the board, effects sized from the current stage's
 * counts, and pet energy effects in challenge mode. Colors come from GameLogic's playing stage,
 * power-downs from the stage argument, and counts from GlobalVars.CurStageData.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameEffect
{
	private Transform m_transform;

	public GameEffect(Transform transform)
	{
		m_transform = transform;
	}

	public void InitRes(CapBlock[,] blocks, StageData stage)
	{
		List<int> colors = GetColors(blocks);
		for (int i = 0; i < colors.Count; i++)
		{
			// Names are built from the color number, e.g. color 3 gives "EatEffectColor3", with
			// ten instances each.
			FlyEffectManager.Singleton.AddParticleToFreeList("EatEffectColor" + colors[i], m_transform, 10, false);
		}
		FlyEffectManager.Singleton.AddParticleToFreeList("EatEffectBlack", m_transform, 40, false);
		FlyEffectManager.Singleton.AddParticleToFreeList("StarDropEffect", m_transform, 10, false);
		FlyEffectManager.Singleton.AddParticleToFreeList("BigBombEffect", m_transform, 1, false);
		FlyEffectManager.Singleton.AddParticleToFreeList("AddSpecialEffect", m_transform, 10, false);
		FlyEffectManager.Singleton.AddParticleToFreeList(CapsConfig.SquareBombEffect, m_transform, 1, false);
		FlyEffectManager.Singleton.AddParticleToFreeList(CapsConfig.BombEffect, m_transform, 1, false);
		FlyEffectManager.Singleton.AddParticleToFreeList(CapsConfig.LineDir1BombEffect, m_transform, 5, false);
		FlyEffectManager.Singleton.AddParticleToFreeList(CapsConfig.LineDir0BombEffect, m_transform, 5, false);
		// The eat-color fly, resort and impact effects are skipped when StageAvailableCount is 1.
		if (LocalUser.Current.StageAvailableCount != 1)
		{
			FlyEffectManager.Singleton.AddParticleToFreeList("EatColorFlyEffect", m_transform, 5, false);
			FlyEffectManager.Singleton.AddParticleToFreeList(CapsConfig.ResortInEffect, m_transform, 30, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("EatColorImpactEffect", m_transform, 2, false);
		}
		CheckGrid(blocks, stage, out bool hasFlower, out bool hasNut, out bool hasPowerDown);
		if (hasFlower)
		{
			FlyEffectManager.Singleton.AddParticleToFreeList("cowshoot-Effect", m_transform, 10, false);
		}
		if (hasPowerDown)
		{
			FlyEffectManager.Singleton.AddParticleToFreeList("WoodGrass-Effect", m_transform, 10, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("Grass-Effect", m_transform, 10, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("CageEffect", m_transform, 10, false);
		}
		if (hasNut)
		{
			FlyEffectManager.Singleton.AddParticleToFreeList("Ice-Effect", m_transform, 10, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("EatNutEffect1", m_transform, 10, false);
		}
		if (GlobalVars.CurStageData.JellyCount > 0)
		{
			FlyEffectManager.Singleton.AddParticleToFreeList("JellyEffect", m_transform, 10, false);
		}
		if (GlobalVars.CurStageData.SelfGrowBlockCount > 0)
		{
			// Integer division sizes the pool, e.g. 5 self-grow blocks give 2 instances, and a
			// single block gives 0.
			FlyEffectManager.Singleton.AddParticleToFreeList("ChocolateEffect", m_transform, GlobalVars.CurStageData.SelfGrowBlockCount / 2, false);
		}
		if (GlobalVars.CurStageData.StoneCount > 0)
		{
			// One instance is pooled per three stones, rounded down, e.g. 7 stones give 2.
			FlyEffectManager.Singleton.AddParticleToFreeList("StoneEffect", m_transform, GlobalVars.CurStageData.StoneCount / 3, false);
		}
		if (GlobalVars.CurStageData.WenXiangCount > 0)
		{
			FlyEffectManager.Singleton.AddParticleToFreeList("WenXiangEatEffect", m_transform, GlobalVars.CurStageData.WenXiangCount / 2, false);
		}
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyblue", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyblueabsorb", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyblueshrink", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergypink", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergypinkabsorb", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergypinkabsorb", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyred", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyredabsorb", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyredshrink", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyyellow", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyyellowabsorb", m_transform, 4, false);
			FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyyellowshrink", m_transform, 4, false);
		}
	}

	/// <summary>
	/// Returns colors 1 to 5 when the stage has no color weights. Otherwise it returns each
	/// distinct weighted color once, so a list with repeats such as {2,2,4} yields {2,4}. Order
	/// follows HashSet enumeration, which does not matter to InitRes since each color only names a
	/// pool.
	/// </summary>
	private List<int> GetColors(CapBlock[,] blocks)
	{
		List<int> list = new List<int>();
		List<TBlockColor> colorWeightValues = GameLogic.Singleton.PlayingStageData.ColorWeightValues;
		if (colorWeightValues.Count == 0)
		{
			for (int i = 1; i < 6; i++)
			{
				list.Add(i);
			}
		}
		else
		{
			HashSet<TBlockColor> hashSet = new HashSet<TBlockColor>();
			for (int j = 0; j < colorWeightValues.Count; j++)
			{
				if (!hashSet.Contains(colorWeightValues[j]))
				{
					hashSet.Add(colorWeightValues[j]);
				}
			}
			HashSet<TBlockColor>.Enumerator enumerator = hashSet.GetEnumerator();
			while (enumerator.MoveNext())
			{
				list.Add((int)enumerator.Current);
			}
		}
		return list;
	}

	/// <summary>
	/// Scans every cell within GameUtil.BlockCountX by BlockCountY, so the block array and stage
	/// must cover that size. A Nut-colored block sets hasNut, a Flower power-down sets hasFlower,
	/// and any power-down with a nonzero value sets hasPowerDown. Flags only go from false to true,
	/// so each result is an OR over all cells.
	/// </summary>
	private void CheckGrid(CapBlock[,] blocks, StageData stage, out bool hasFlower, out bool hasNut, out bool hasPowerDown)
	{
		hasFlower = false;
		hasNut = false;
		hasPowerDown = false;
		for (int i = 0; i < GameUtil.BlockCountX; i++)
		{
			for (int j = 0; j < GameUtil.BlockCountY; j++)
			{
				CapBlock capBlock = blocks[i, j];
				if (capBlock != null && capBlock.color == TBlockColor.Nut)
				{
					hasNut = true;
				}
				if (stage.GetPowerDown(i, j) == PowerDownEnum.Flower)
				{
					hasFlower = true;
				}
				if (stage.GetPowerDown(i, j) != 0)
				{
					hasPowerDown = true;
				}
			}
		}
	}
}
