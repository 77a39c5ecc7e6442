/*
 * Contract for saving, reading and deleting a user name with a password or a token, and for
 * checking whether credentials exist.
 */
namespace dorsario._1
{
	public interface ICredentialsService
	{
		string UserName { get; }
		string Password { get; }

		string Token { get; }


		void SaveCredentials (string userName, string password);

        void SaveToken(string userName, string Token);

        void DeleteCredentials ();

        void DeleteToken();

		bool DoCredentialsExist ();
	}
}
