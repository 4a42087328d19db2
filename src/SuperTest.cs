/*
 * A test harness that drives one UnitsCommon from UI calls: it points the unit at targetUnit,
 * changes its facing, applies Health and redraws its health bar, or despawns it. Each frame it
 * also logs the name of any 2D collider under a left click.
 */
using UnityEngine;

public class SuperTest : MonoBehaviour
{
	public UnitsCommon unit;
	public UnitsCommon targetUnit;

	public float Health;

	public UnitSide Side;

	public void SetTarget()
	{
		unit.SetTarget(targetUnit);
	}

	int cnt = 0;
	/// <summary>
	/// Maps 0 to 3 onto the four sides; any other value changes nothing.
	/// </summary>
	public void SetSide(int side)
	{
		switch (side)
		{
			case 0:
				unit.SetSide(UnitSide.BackLeft, true, false);
				Debug.Log("BackLeft");
				break;
			case 1:
				unit.SetSide(UnitSide.BackRight, true, false);
				Debug.Log("BackRight");
				break;
			case 2:
				unit.SetSide(UnitSide.FrontLeft, true, false);
				Debug.Log("FrontLeft");
				break;
			case 3:
				unit.SetSide(UnitSide.FrontRight, true, false);
				Debug.Log("FrontRight");
				break;
		}
	}

	/// <summary>
	/// Steps cnt before switching, so the first call gives BackRight, then FrontLeft, FrontRight,
	/// and the fourth wraps cnt to 0 for BackLeft.
	/// </summary>
	public void SetSide()
	{
		cnt++;
		if (cnt == 4)
			cnt = 0;

		switch (cnt)
		{
			case 0:
				unit.SetSide(UnitSide.BackLeft, true, false);
				Debug.Log("BackLeft");
				break;
			case 1:
				unit.SetSide(UnitSide.BackRight, true, false);
				Debug.Log("BackRight");
				break;
			case 2:
				unit.SetSide(UnitSide.FrontLeft, true, false);
				Debug.Log("FrontLeft");
				break;
			case 3:
				unit.SetSide(UnitSide.FrontRight, true, false);
				Debug.Log("FrontRight");
				break;
		}
	}

	public void SetHealth()
	{
		unit.SetHealth(Health);
		unit.PopulateHealthBar(false);
	}

	public void Despawn()
	{
		unit.Despawn();
	}
	
	void Update()
	{
		// Needs a Camera on this same GameObject to turn the mouse position into world space.
		Vector2 mousePos = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);

		if (Input.GetMouseButtonDown(0))
		{
			// A zero-direction ray only hits colliders that cover the clicked point itself.
			RaycastHit2D hit = Physics2D.Raycast(mousePos, Vector2.zero);
			if (hit.collider != null)
				Debug.Log(hit.collider.gameObject.name);
		}
	}
}
