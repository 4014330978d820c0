namespace Assets._Network.Photon.LoadbalancingApi
{
    /*
	Below, each JoinType is described.
	*/
	public enum JoinType
	{
		/*
		Create a room.
		*/
		CreateRoom,
		/*
		Join a room.
		*/
		JoinRoom,
		/*
		Join a random room.
		*/
		JoinRandomRoom,
    }
}
