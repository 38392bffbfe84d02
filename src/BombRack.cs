/*
 * Owns a fixed pool of bombCount bombs created once in Awake and hands them out from the last
 * index down: dropABomb decrements the count and drops the bomb at that index from the rack's
 * position, while rearm only resets the count to bombCount.
 */
using UnityEngine;

public class BombRack : MonoBehaviour
{
	public GameObject bombPrefab;
	public int bombCount = 10;

	private GameObject[] mBombs;
	private int mCurrentBombCount;

    public bool IsEmpty
    {
        get { return (mCurrentBombCount == 0); }
    }

    public int CurrentBombCount
    {
        get { return mCurrentBombCount; }
    }

    void Awake()
	{
		mBombs = new GameObject[bombCount];

		for(int i = 0; i < bombCount; ++i)
		{
			mBombs[i] = (GameObject)Instantiate(bombPrefab);
			mBombs[i].SetActive(false);
		}
	}

	void Start()
	{
		rearm();
	}

	public void dropABomb()
	{
		if (mCurrentBombCount > 0)
		{
			--mCurrentBombCount;
			mBombs[mCurrentBombCount].GetComponent<Bomb>().drop(transform.position);
		}
	}

	public void rearm()
	{
		mCurrentBombCount = bombCount;
	}
}
