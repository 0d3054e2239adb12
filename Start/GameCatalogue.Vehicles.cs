namespace Start
{
	/// <summary>
	/// The helicopter's entry in the vehicles: it flies the levels that take a helicopter and starts
	/// at the level's helipad.
	/// </summary>
	public static partial class GameCatalogue
	{
		public const string Heli = "Heli";

		static FVehicleInfo Helicopter()
		{
			return Plane(Heli, "Electric fixed-pitch helicopter.", v =>
			{
				v.vehicleType = FVehicleType.Heli;
				v.mainResource.resourceName = Heli;
				v.displayResource.resourceName = Heli + Display;
			});
		}
	}
}
