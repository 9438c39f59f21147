/*
 * Wraps a single BranovikHttpClient and turns each API operation into a URL from the static Url
 * overloads plus one typed GetAsync, PostAsync, PutAsync or DeleteAsync call, whose JSON answer is
 * deserialized into the requested type. login parses the token that OAuth2Async returns and
 * installs it in the shared http client, which then sends it as a bearer header on later requests;
 * logout clears it. userExistsPerEmail, userExistsPerLogin and SearchUsers catch BranoVikHttpError
 * and return null on status 404, letting other errors propagate. DistantLogs is static and uses
 * its own HttpClient, so it sends no token and swallows every failure.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using ZalroDex;
using Newtonsoft.Json;
using System.Net;

namespace ZalroDex 
{
	/// <summary>
	/// Branovik http client used to make http requests
	/// </summary>
	class BranovikClient
	{
		/// <summary>
		/// The single instance through which every instance method here sends its requests; it
		/// holds the installed token and the credentials used for re-login.
		/// </summary>
		private BranovikHttpClient httpClient;

		public BranovikClient()
		{
			this.httpClient =  new BranovikHttpClient();
		}

		public async Task<BranoVikUser> Me()
		{
			return await this.httpClient.GetAsync<BranoVikUser>(BranovikHttpClient.Url("me"));
		}

        /// <summary>
        /// A userId of 0 drops the owner filter; for example userId 42 gives
        /// timelines?owner=42&amp; while 0 gives plain timelines.
        /// </summary>
        public async Task<BranoVikEntries> Timelines(int userId)
        {
            if (userId != 0)
            {
                return await this.httpClient.GetAsync<BranoVikEntries>(
                    BranovikHttpClient.Url("timelines", new BranoVikQueryStr() { { "owner", userId.ToString() } }));
            }
            else
            {
                return await this.httpClient.GetAsync<BranoVikEntries>(BranovikHttpClient.Url("timelines"));
            }
        }

		public async Task<BranoVikNode> GetNode(String nodeId)
		{
			return await this.httpClient.GetAsync<BranoVikNode>(BranovikHttpClient.Url("nodes", nodeId));
		}

		public async Task<BranoVikNodePreview> GetNodePreview(String nodeId)
		{
            return await this.httpClient.GetAsync<BranoVikNodePreview>(BranovikHttpClient.Url("nodes", nodeId, "previews"));
		}

        /// <summary>
        /// Contacts, invites and blocked users all come from users/{userId}/users and differ only
        /// in the type query parameter, plus way for invites.
        /// </summary>
        public async Task<List<BranoVikContact>> GetContacts(int userId) 
        {
            return await this.httpClient.GetAsync<List<BranoVikContact>>(BranovikHttpClient.Url("users", userId.ToString(), "users" , 
                new BranoVikQueryStr() { {"type", "CONTACT" }}));
        }

        public async Task<BranoVikUser> GetUser(int userId)
        {
            return await this.httpClient.GetAsync<BranoVikUser>(BranovikHttpClient.Url("users", userId.ToString()));
        }

        /// <summary>
        /// receivedInvites picks way=in when true and way=out when false; both requests otherwise
        /// use the same URL and result type.
        /// </summary>
        public async Task<List<BranoVikContact>> GetInvites(int userId, bool receivedInvites = true)
        {
                        UriBuilder UriB;
                        if (receivedInvites)
                        {
                            UriB = BranovikHttpClient.Url("users", userId.ToString(), "users" , 
                            new BranoVikQueryStr() { {"type", "INVITE"}, {"way", "in"}});

                        }else
                        {
                            UriB = BranovikHttpClient.Url("users", userId.ToString(), "users" , 
                            new BranoVikQueryStr() { {"type", "INVITE"}, {"way", "out"}});

                        }
            return await  this.httpClient.GetAsync<List<BranoVikContact>>(UriB);
        }

        public async Task <List<BranoVikContact>> GetBlocked(int userId)
        {
            UriBuilder UriB = BranovikHttpClient.Url("users", userId.ToString(), "users" , 
                new BranoVikQueryStr() { {"type", "BLOCK"}});
            return await  this.httpClient.GetAsync<List<BranoVikContact>>(UriB);
        }

        /// <summary>
        /// Posts an AppleReceipt body holding only the receipt to appleorders and reads the answer
        /// as the user.
        /// </summary>
        public async Task<BranoVikUser> PostAppleIAP(string pid, string receipt)
        {
            AppleReceipt app = new AppleReceipt { receipt = receipt};
            UriBuilder UriB = BranovikHttpClient.Url("appleorders");
            return await this.httpClient.PostAsync<BranoVikUser>(UriB, app);
        }

        /// <summary>
        /// BlockUser, InviteUser and AcceptInvite all post to users/{fromId}/users/{toId} and
        /// differ only in the type, and the key where there is one, in the JSON body.
        /// </summary>
        public async Task<BranoVikContact> BlockUser(int fromId, int toId)
        {
            UriBuilder UriB = BranovikHttpClient.Url("users", fromId.ToString(), "users" , toId.ToString());

            return await this.httpClient.PostAsync<BranoVikContact>(UriB, new {type = "BLOCK"});
        }

        public async Task<BranoVikContact> InviteUser(int fromId, int toId, string key)
        {
            UriBuilder UriB = BranovikHttpClient.Url("users", fromId.ToString(), "users" , toId.ToString());

            return await this.httpClient.PostAsync<BranoVikContact>(UriB, new {type = "INVITE", key = key});
        }

        public async Task<BranoVikContact> AcceptInvite(int fromId, int toId, String key)
        {
            UriBuilder UriB = BranovikHttpClient.Url("users", fromId.ToString(), "users" , toId.ToString());

            return await this.httpClient.PostAsync<BranoVikContact>(UriB, new { type = "CONTACT", key = key});
        }

        /// <summary>
        /// DeleteAsync builds a request without a body, so the relation type goes into the query
        /// string instead.
        /// </summary>
        public async Task DeclineInvite(int fromId, int toId, String key)
        {
            UriBuilder UriB = BranovikHttpClient.Url("users", fromId.ToString(), "users" , toId.ToString(), 
                new BranoVikQueryStr() { {"type", "INVITE" }});

            // The response is deserialized as object and discarded; only an exception tells the
            // caller that the delete failed.
            await this.httpClient.DeleteAsync<object>(UriB);
        }

        public async Task ReportUser(int userId)
        {
            UriBuilder UriB = BranovikHttpClient.Url("users", userId.ToString());
            // Reporting is a PUT on the user resource with the fixed type Other in the body.
            await this.httpClient.PutAsync<object>(UriB, new {type = "Other" });
        }

        public async Task DeleteUserRelation(int fromId, int toId, string type)
        {
            // type is passed through unchanged; for example "BLOCK" with ids 3 and 8 gives
            // users/3/users/8?type=BLOCK&.
            UriBuilder UriB = BranovikHttpClient.Url("users", fromId.ToString(), "users" , toId.ToString(), 
                new BranoVikQueryStr() { {"type", type } });

            await this.httpClient.DeleteAsync<object>(UriB);
        }

		public async Task<List<Offer>> GetOffers()
		{
            // The query always carries new=true.
            UriBuilder UriB = BranovikHttpClient.Url("offers", new BranoVikQueryStr(){{"new", "true"}});
			return await this.httpClient.GetAsync<List<Offer>>(UriB);
		}
		
		public async Task<List<Order>> GetOrders()
		{
            UriBuilder UriB = BranovikHttpClient.Url("orders");
			return await this.httpClient.GetAsync<List<Order>>(UriB);
		}
		
		public async Task<Order> GetOrder(int id)
		{
            UriBuilder UriB = BranovikHttpClient.Url("orders", id.ToString());
			return await this.httpClient.GetAsync<Order>(UriB);
		}

		public async Task DeleteOrder(int id)
		{
            UriBuilder UriB = BranovikHttpClient.Url("orders", id.ToString());
			await this.httpClient.DeleteAsync<object>(UriB);
		}

		/// <summary>
		/// OAuth2Async also records the login, password and sign-in time in the http client, which
		/// ReLogin reuses later.
		/// </summary>
		public async Task<bool> login(string login, string password)
		{
			String content = null;
			OAuth2Token token = null;
            
			content = await this.httpClient.OAuth2Async(login, password);

			// A null body and a body without access_token both surface as BranoVikErrorNoNetwork, so
			// callers cannot tell a refused login from a network failure by exception type.
			if (content == null) {
				// A null body from OAuth2Async is reported as a network failure.
				throw new BranoVikErrorNoNetwork();
			}

			//Finaly Deserialize answer
			token = Newtonsoft.Json.JsonConvert.DeserializeObject<OAuth2Token>(content);

            //Save token inside client
            if (token == null || String.IsNullOrEmpty(token.access_token)) {
                // A body that is not JSON makes DeserializeObject throw before this check, and
                // that exception propagates as is.
                throw new BranoVikErrorNoNetwork();
            }

            // Installing the token rewrites the Authorization header on the shared client, so
            // every later request carries the new bearer value.
            this.httpClient.SetOAuth2Token(token);

			// Failures always surface as exceptions, so a completed call returns true and never
			// false.
			return true;
		}

		/// <summary>
		/// Returns null when the server answers 404; any other HTTP error is rethrown with its
		/// status and body.
		/// </summary>
		public async Task<UserExists> userExistsPerEmail(String email)
		{
            try 
            {
                return await this.httpClient.GetAsync<UserExists>(BranovikHttpClient.Url("userexists", 
						new BranoVikQueryStr() {
							{"email", email }
						})
				);
            } catch (BranoVikHttpError e) 
            {
                if (e.Status == HttpStatusCode.NotFound)
                {
                    return null;
                }
                throw;
            }
		}

		/// <summary>
		/// Sends the whole batch request r in a single POST to batch and reads back one list of
		/// per-item responses.
		/// </summary>
		public async Task<List<BranoVikBatchResponse<UserExists>>> userExistsPerEmailBatch(BranoVikBatchRequest r)
		{
            return await this.httpClient.PostAsync<List<BranoVikBatchResponse<UserExists>>>(BranovikHttpClient.Url("batch"), r);	 
		}

		/// <summary>
		/// Same as userExistsPerEmail but queries by login, with the same 404-to-null rule.
		/// </summary>
		public async Task<UserExists> userExistsPerLogin(String login)
		{
            try 
            {
                return await this.httpClient.GetAsync<UserExists>(BranovikHttpClient.Url("userexists", 
						new BranoVikQueryStr() {
							{"login", login}
						})
				);
            } catch (BranoVikHttpError e) 
            {
                if (e.Status == HttpStatusCode.NotFound)
                {
                    return null;
                }
                throw;
            }
		}

        public async Task<BranoVikUser> Subscribe(SubscribeRequest request)
        {
            return await this.httpClient.PostAsync<BranoVikUser>(BranovikHttpClient.Url("subscribe"), request);
        }

        /// <summary>
        /// Returns the token currently installed, which is null before login and after logout.
        /// </summary>
        public OAuth2Token GetOAuth2Token()
        {
            return this.httpClient.GetOAuth2Token();
        }

        /// <summary>
        /// Sends the given token along with fixed appId and redirect strings and reads the answer
        /// as a FacebookAnswer.
        /// </summary>
        public async Task<FacebookAnswer> FacebookConnect(string token)
        {
            return await this.httpClient.PostAsync<FacebookAnswer>(BranovikHttpClient.Url("facebook"), new { 
                   token = token,
                   appId = "YOUR_FACEBOOK_APP_ID",
                   redirect = "https://files.example/",
            });
        }

		/// <summary>
		/// Installing a null token only removes the Authorization header; the method always returns
		/// true.
		/// </summary>
		public bool logout()
		{
            this.httpClient.SetOAuth2Token(null);
			return true;
        }

		/// <summary>
		/// An "@" anywhere in searchText selects an email search, otherwise a login search; for
		/// example "a@b" becomes users?email=a%40b&amp; because the query escapes "@".
		/// </summary>
		public async Task<BranoVikContactUser> SearchUsers(String searchText) 
		{
			try
			{
                if (searchText.Contains("@"))
                {
                        return await this.httpClient.GetAsync<BranoVikContactUser>(BranovikHttpClient.Url("users", 
                                new BranoVikQueryStr()
                                {
                                        {"email", searchText}
                                })
                        );
                } else {
                        return await this.httpClient.GetAsync<BranoVikContactUser>(BranovikHttpClient.Url("users", 
                                new BranoVikQueryStr()
                                {
                                        {"login", searchText}
                                })
                        );
                }
			} catch (BranoVikHttpError e) {
				// 404 means no matching user and gives null; other HTTP errors propagate.
				if (e.Status == HttpStatusCode.NotFound)
				{
					return null;
				}
				throw;
			}
		}

		/// <summary>
		/// The endpoint answers with a BranoVikSearchNodeResult wrapper, and only its results list
		/// is returned.
		/// </summary>
		public async Task<List<BranoVikNode>> SearchNodes(String searchText) 
		{
            BranoVikSearchNodeResult d = await this.httpClient.GetAsync<BranoVikSearchNodeResult>(BranovikHttpClient.Url("nodes", 
                    new BranoVikQueryStr()
                    {
                            {"search", searchText}
                    })
            );
            return d.results;
		}

		public async Task<List<BranoVikNode>> SearchMyNodes(String searchText) 
		{
            // Same request as SearchNodes with mine=true added to the query.
            BranoVikSearchNodeResult d = await this.httpClient.GetAsync<BranoVikSearchNodeResult>(BranovikHttpClient.Url("nodes", 
                    new BranoVikQueryStr()
                    {
                            {"search", searchText},
                            {"mine", "true"}
                    })
            );
            return d.results;
		}

		/// <summary>
		/// Posts the contacts, subject, message and login wrapped in a BranoVikInviteEmailRequest
		/// to users/{fromUserId}/invites and ignores the answer.
		/// </summary>
		public async Task SendEmailInvites(Int32 fromUserId, DeviceContact[] contacts, string subject, string message, string login)
		{
            await this.httpClient.PostAsync<Object>(BranovikHttpClient.Url("users", fromUserId.ToString(), "invites"), new BranoVikInviteEmailRequest(contacts, subject, message, login));
		}

		public async Task SendClue(string loginOrEmail)
		{
            // The login or email is sent in a field named message.
            await this.httpClient.PostAsync<Object>(BranovikHttpClient.Url("sendclue"), new { 
                   message = loginOrEmail});
		}

        /// <summary>
        /// Builds the post from the token last kept in BranoVikClientController, localized name and
        /// description texts, and the user's login and big avatar URL.
        /// </summary>
        public async Task PostFacebookMessage(string facebookMessage, BranoVikUser me) 
        {
            FacebookPost post = new FacebookPost();
            post.message = facebookMessage;
            post.accessToken = BranoVikClientController.lastFacebookToken;
            post.caption = "www.files.example";
            post.description = Translation.BranoVikLoc.FacebookMessageDescription;
            // The login is escaped into the path; for example "a b" becomes a%20b, followed by the
            // fixed ?F suffix.
            post.link = "https://files.example/u/" + Uri.EscapeDataString(me.login) + "?F";
            post.name = Translation.BranoVikLoc.FacebookMessageName;
            post.picture = me.bigAvatarUrl;
            await this.httpClient.PostAsync<Object>(BranovikHttpClient.Url("facebookmessage"), 
            	post);
        }
		
        public async Task<Offer> GetAndroidOffer()
        {
			// The query always asks for version 3.
			return await this.httpClient.GetAsync<Offer>(BranovikHttpClient.Url("androidoffer", new BranoVikQueryStr() {{"version", "3"}}));
        }
        
        /// <summary>
        /// Only the offer's id is taken from offer; token is serialized as is, whatever its type,
        /// and the answer is read as an Offer.
        /// </summary>
        public async Task<Offer> PostOrder(string provider, Offer offer, string currency, object token)
		{
            return await this.httpClient.PostAsync<Offer>(BranovikHttpClient.Url("orders"), new { 
                   provider = provider,
                   offerId = offer.id,
                   currency = currency,
                   token = token
            });
        }

		public async Task<BranoVikNode> CreateFolder(string folderName, BranoVikNode parent)
		{
            // The body is a string dictionary, so parent.id goes out as a JSON string; the created
            // node is unwrapped from the BranoVikNodeData answer.
            BranoVikNodeData resp = await this.httpClient.PostAsync<BranoVikNodeData>(
				BranovikHttpClient.Url("nodes"),
                new Dictionary<string, string>
				{
                    {"name", folderName},
                    {"type", "folder"},
                    {"parentId", parent.id}
                }
			);
			// A response body that deserializes to null gives a null folder instead of an
			// exception.
			return resp != null ? resp.Node : null;
		}

		public async Task<BranoVikUploadUrl> GetUploadUrl(string filename, BranoVikNode parent)
		{
			try
			{
				// Posts a file node under parent; the success answer is ignored, and the catch
				// below reads the upload URL from the error body.
				await this.httpClient.PostAsync<Object>(
					BranovikHttpClient.Url("nodes"),
					new Dictionary<string, string>
					{
						{"name", filename},
						{"type", "file"},
						{"parentId", parent.id},
						{"fkey", "********************************************"},
						{"fid", "************************"},
					}
				);
			} catch (BranoVikHttpError e) {
				// Only a 404 body is read as the upload URL; any other HTTP error is passed on, and
				// a success response ends in a null return.
				if (e.Status == HttpStatusCode.NotFound)
				{
					return JsonConvert.DeserializeObject<BranoVikUploadUrl>(e.Content);
				}
				throw;
			}
			return null;
		}

		/// <summary>
		/// Sends line and uid as query parameters in a plain GET on a fresh HttpClient that has no
		/// token or User-Agent, and ignores the response.
		/// </summary>
		public static async Task DistantLogs(string line, string uid)
        {
			try {
				UriBuilder uri = BranovikHttpClient.Url("distantlogs", new BranoVikQueryStr()
				{
					{"line", line},
					{"uid", uid},
				});
				HttpClient http = new HttpClient();
				await http.GetAsync(uri.ToString());
			} catch (Exception)
			{

			}
        }
    }
}
