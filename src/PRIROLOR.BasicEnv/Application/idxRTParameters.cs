namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Slots of RTStatusPanelController's parameter list, in the order the controller names them.
	/// EndOfList is the number of slots.
	/// </summary>
	internal enum idxRTParameters
	{
		MomentaryOverload = 0,
		PersistentOverload,
		MeasState,
		ElapsedTime,
		ProjectDirty,
		ProjectName,
		Job,
		FeedBack,
		TransducerIcon0,
		TransducerIcon1,
		CalibrationState,
		IsCalibrated,
		Device,
		Input,
		TransducerId,
		RelationSelector,
		FrequencySelector,
		AuxOutput,
		MapBased,
		ViewMode,
		ShowViewModeSelector,
		SelectedRTParameter,
		T20Status,
		T30Status,
		EDTStatus,
		T20RoomAverageStatus,
		T30RoomAverageStatus,
		EDTRoomAverageStatus,
		Input2,
		TransducerId2,
		ChannelUsed,
		NoiseGenerator,
		IsCalibrated2,
		ProgressIndicator,
		EndOfList
	}
}
