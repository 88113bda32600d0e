/*
 * Gathers the chests that serve a point: those inside the base whose benches cover it, cached per
 * base, plus travelling chests found once per instance and filtered per point. Every chest passes
 * through Ready once. Ready keeps chests usable for the given use that are neither in use nor
 * busy, loads their filters and reloads the owned ones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS
{
	/// The bases around a point, and the chests in them, with their filters read once.
	internal class Surroundings
	{
		private readonly Player _player;
		private readonly Use _use;
		private readonly List<Place> _places = new List<Place>();
		/// <summary>
		/// Travelling chests are loaded on the first Passing call and reused for every later point.
		/// </summary>
		private List<Collector> _travelling;

		public Surroundings(Player player, Use use)
		{
			_player = player;
			_use = use;
		}

		public class Place
		{
			public List<CraftingStation> Benches;
			public List<Collector> Chests = new List<Collector>();
			public readonly Dictionary<string, List<Choice>> Choices = new Dictionary<string, List<Choice>>();
		}

		public class Collector
		{
			public BaseChest In;
			public ChestFilter Filter;
		}

		public class Choice
		{
			public Collector Chest;
			public int Rank;
		}

		public Place At(Vector3 at)
		{
			var place = _places.FirstOrDefault(known => Base.Covers(known.Benches, at));
			if (place == null)
			{
				var benches = Base.At(at);
				place = new Place { Benches = benches };
				// A point without benches gets an empty Place that is not cached, so each such
				// call queries Base.At again. Found chests are kept only when the benches also
				// cover the chest's position.
				if (benches.Count > 0)
				{
					place.Chests = Ready(BaseChests.Find(_player, benches, at, _use == Use.Pull)
						.Where(chest => Base.Covers(benches, chest.Container.transform.position)).ToList());
					_places.Add(place);
				}
			}
			return place;
		}

		public List<Collector> Passing(Place place, Vector3 point)
		{
			_travelling = _travelling ?? Ready(BaseChests.FindTravelling(_player, _use == Use.Pull));
			return _travelling.Where(chest =>
			{
				var at = chest.In.Container.transform.position;
				// A travelling chest must be in range, share the point's interior state, and not
				// already be among the place's chests, matched by container so no chest is listed
				// twice.
				return BaseChests.IsInRange(at, point) && Character.InInterior(at) == Character.InInterior(point)
					&& !place.Chests.Any(known => known.In.Container == chest.In.Container);
			}).ToList();
		}

		public List<Collector> Reaching(Vector3 point)
		{
			var place = At(point);
			// Base chests come first, followed by passing ones.
			return place.Chests.Concat(Passing(place, point)).ToList();
		}

		public List<BaseChest> Nearest(Vector3 point) =>
			Reaching(point).Select(chest => chest.In).OrderBy(chest => Vector3.Distance(chest.Container.transform.position, point)).ToList();

		/// Reads each usable chest's filter, then reloads the chests owned here.
		private List<Collector> Ready(List<BaseChest> chests)
		{
			var collectors = chests.Where(chest => Supplies.IsUsed(chest.Container, chest.Save, _use) && !chest.Container.IsInUse() && !Supplies.IsBusy(chest))
				.Select(chest => new Collector { In = chest, Filter = ChestFilter.Load(chest.Save) }).ToList();
			// Only chests whose container reports IsOwner are reloaded.
			collectors.Where(chest => chest.In.Container.IsOwner()).ToList().ForEach(chest => BaseChests.Reload(chest.In.Container));
			return collectors;
		}
	}
}
