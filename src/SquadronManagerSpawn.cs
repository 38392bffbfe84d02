using UnityEngine;

public partial class SquadronManager
{
	/// <summary>
	/// Drafts where a squadron leader enters and which way it heads: on a side, behind or in front
	/// of the screen, by the spawn probabilities. The side and the position follow the player's place
	/// in the area computed in Start: a player on the right brings planes from the left more often,
	/// and planes from the front or behind come near the player's column.
	/// Returns true when the leader enters from a side.
	/// </summary>
	protected bool computeLeaderSpawnPosition(SpawnProbability spawnProbability, out Vector3 position, out Quaternion orientation)
	{
		Vector3 playerPosition = mPlayer.transform.position;
		float playerRatioX = Mathf.Clamp01((playerPosition.x - mLeftBorderForPlayerProba) / mWidthForPlayerProba);
		float playerRatioZ = Mathf.Clamp01((playerPosition.z - mBottomBorderForPlayerProba) / mHeightForPlayerProba);
		float height = Random.Range(mBoundary.SpawnLimitMinHeight, mBoundary.SpawnLimitMaxHeight);

		float totalProba = spawnProbability.spawnOnSideProba + spawnProbability.spawnBehindProba + spawnProbability.spawnFrontProba;
		float draft = Random.value * totalProba;
		if (draft < spawnProbability.spawnOnSideProba)
		{
			//Somewhere ahead of the player, crossing the screen
			float topBorder = mBottomBorderForPlayerProba + mHeightForPlayerProba;
			float z = Random.Range(Mathf.Lerp(mBottomBorderForPlayerProba, topBorder, playerRatioZ), topBorder);
			if (Random.value < playerRatioX)
			{
				position = new Vector3(Random.Range(mBoundary.SpawnLimitMinLeft, mBoundary.SpawnLimitMaxLeft), height, z);
				orientation = Quaternion.Euler(0, 90, 0);
			}
			else
			{
				position = new Vector3(Random.Range(mBoundary.SpawnLimitMinRight, mBoundary.SpawnLimitMaxRight), height, z);
				orientation = Quaternion.Euler(0, -90, 0);
			}
			return true;
		}

		//Halfway between a drafted column and the player's one
		float x = (Random.Range(mLeftBorderForPlayerProba, mLeftBorderForPlayerProba + mWidthForPlayerProba) + playerPosition.x) * 0.5f;
		if (draft < spawnProbability.spawnOnSideProba + spawnProbability.spawnBehindProba)
		{
			position = new Vector3(x, height, Random.Range(mBoundary.SpawnLimitMinBottom, mBoundary.SpawnLimitMaxBottom));
			orientation = Quaternion.Euler(0, 0, 0);
		}
		else
		{
			position = new Vector3(x, height, Random.Range(mBoundary.SpawnLimitMinTop, mBoundary.SpawnLimitMaxTop));
			orientation = Quaternion.Euler(0, 180, 0);
		}
		return false;
	}
}
