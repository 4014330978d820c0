using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// One page of a profile search.
    /// </summary>
    public class PagginatedUserProfilesDTO
    {
        public List<UserProfileDTO> UserProfileDtos { get; set; }

        public int Page { get; set; }

        public int PagesCount { get; set; }
    }
}
