/*
 * Fills one ranking tab from a ranking response as a coroutine, placing one entry per frame. The
 * first three entries go into the pre-placed podium elements, and the rest are instantiated as
 * RankLine rows under the list container. The index field persists between calls, so a later call
 * continues after the entries already shown.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Ranking;

using AlreNor.Tools.Extensions;

namespace AlreNor.Hub.Rank
{
	public class TabController : MonoBehaviour
	{
		[SerializeField] private List<PodiumElement> podiums = null;
		[SerializeField] private RankLine RankLinePrefab = null;
		[SerializeField] private Transform List = null;
		private RankResponse _response = null;

		private int index = 0;
		
		public IEnumerator FillWithRanks(RankResponse response)
		{
			if(podiums != null || RankLinePrefab != null || List != null)
			{
				var WFE = new WaitForEndOfFrame();
				while(index < 3 && index < response.Ranks.Count)
				{
					podiums[index].gameObject.SetActive(true);
					podiums[index].Init(response.Ranks[index], index + 1);
					yield return WFE;
					index++;
				}
				RankLine line = null;
				while(index < response.Ranks.Count)
				{
					line = Object.Instantiate(RankLinePrefab, Vector3.zero, Quaternion.identity, List);
					line.Init(response.Ranks[index], index + 1);
					yield return WFE;
					// Done after a frame has passed; the new row's z position is then forced to 0.
					line.transform.SetPosition(z: 0);
					index++;
				}
				// Once all rows exist, the last row is deactivated and reactivated one frame
				// apart.
				if(line != null)
				{
					line.gameObject.SetActive(false);
					yield return new WaitForEndOfFrame();
					line.gameObject.SetActive(true);
					yield return new WaitForEndOfFrame();
				}
			}
		}
		/// <summary>
		/// The parent is toggled along with the tab, so the tab's container shows and hides with
		/// it.
		/// </summary>
		public void SetActiveContent(bool value)
		{
			transform.parent.gameObject.SetActive(value);
			gameObject.SetActive(value);
		}
	}
}
