/*
 * Wraps streams in GZip compression and decompression, and also provides a reversible byte
 * encoding (StripStream and RebuildStream) that swaps known ASCII identifiers for two-byte table
 * references. StripStream reads the whole source and writes a 4-byte length, an optional 4-byte
 * CRC32 of the first 200 bytes, and then a sequence of literal runs and table references.
 * RebuildStream parses that layout back, checking every code against the same tables. Both
 * directions depend on GetStripStrings and the field arrays being identical on the encoding and
 * decoding side. Every public method closes the source it is given, except RebuildStream on empty
 * input.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace CompressedSink
{
	/// <summary>
	/// The tables are instance fields created with each instance, and the methods below only read
	/// them.
	/// </summary>
	public class CompressionHelper
	{
		/// <summary>
		/// Copies the whole source through a GZipStream into memory in 4 KB chunks and returns the
		/// compressed bytes rewound to the start. The source is closed, so the caller must not use
		/// it afterwards.
		/// </summary>
		public System.IO.Stream Compress( Stream source )
		{
			MemoryStream compressedStream = new MemoryStream();

		    // leaveOpen is true so that closing the GZipStream below writes its final block and
		    // footer without also closing compressedStream, which must stay readable to be
		    // returned.
		    GZipStream gZipStream = new GZipStream(compressedStream, CompressionMode.Compress, true);

			byte[] buffer = new byte[4096];
			int bytes;
			while( (bytes = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				gZipStream.Write(buffer, 0, bytes);
			}
			// Closing flushes the remaining compressed data into compressedStream, so it must
			// happen before the stream is rewound and returned.
			gZipStream.Close();
			source.Close();

			// Rewinds so the caller reads from the first compressed byte rather than from the end
			// where writing stopped.
			compressedStream.Position = 0;
			return compressedStream;
		}

		/// <summary>
		/// Inflates the whole gzip source into memory and returns it rewound. Both source and the
		/// GZipStream are closed, so ownership of the source passes to this method. Input that is
		/// not valid gzip data makes GZipStream.Read throw.
		/// </summary>
		public System.IO.Stream Decompress( Stream source )
		{
			MemoryStream decompressedStream = new MemoryStream();

			// leaveOpen is not set here, so disposing gZipStream also disposes source.
			GZipStream gZipStream = new GZipStream(source, CompressionMode.Decompress);

			byte[] buffer = new byte[4096];
			int bytes;
			// Read returning 0 marks the end of the decompressed data.
			while( (bytes = gZipStream.Read(buffer, 0, buffer.Length)) > 0)
			{
				decompressedStream.Write(buffer, 0, bytes);
			}
			source.Close();
			gZipStream.Close();

			decompressedStream.Position = 0;
			return decompressedStream;
		}

		/// <summary>
		/// Encodes the bytes read into a 4-byte length, an optional 4-byte hash, and then records.
		/// A byte below 128 is a literal run count from 1 to 127 followed by that many raw bytes. A
		/// byte of 128 or more is 128 plus a table index, followed by one entry-index byte. Pass
		/// the same hash flag to RebuildStream, since nothing in the output records it. Empty input
		/// gives an empty stream with no header.
		/// </summary>
		public System.IO.Stream StripStream( Stream source, bool hash )
		{
			int hashValue = 0;
			// The source must support Length, and only the bytes reported by the single Read call
			// are encoded.
			byte[] input = new byte[source.Length];
			// Sized at one and a half times the input plus 16. This leaves room for the 8-byte
			// header and for literal input, which adds one count byte per 127 bytes. Each table
			// match writes 2 bytes in place of an entry of at least 4 characters.
			byte[] output = new byte[source.Length + source.Length / 2 + 16];
			int outPos = 0;
			int length = source.Read(input, 0, (int)source.Length);
			if (length > 0)
			{
				if (hash)
				{
					// The hash covers at most the first 200 bytes. For example, a 1,000-byte input
					// is hashed over bytes 0 to 199 only.
					hashValue = CRC32.Compute(input, 0, Math.Min(200, input.Length));
				}
				// BitConverter uses the machine's byte order, so the encoder and decoder must run
				// with the same endianness.
				byte[] lengthBytes = BitConverter.GetBytes(length);
				for (int i = 0; i < 4; i++)
				{
					output[outPos++] = lengthBytes[i];
				}
				if (hash)
				{
					byte[] hashBytes = BitConverter.GetBytes(hashValue);
					for (int i = 0; i < 4; i++)
					{
						output[outPos++] = hashBytes[i];
					}
				}

				// runHeaderPos remembers where the open literal run's count byte sits. The count
				// is written as 0 first and back-filled when the run closes.
				bool inLiteralRun = false;
				int runHeaderPos = outPos;
				int runLength = 0;
				int pos = 0;
				while (pos < length)
				{
					byte current = input[pos];
					int tableIndex = 0;
					bool matched = false;
					string[] table = null;
					// Only ASCII letters select a table: 'a' to 'z' map to 0 to 25, and 'A' to 'Z'
					// map to 30 to 55, leaving 26 to 29 unused. For example, 'C' gives 32, and its
					// code byte is 32|128 = 160.
					if (current >= 'a' && current <= 'z')
					{
						tableIndex = current - 'a';
						table = GetStripStrings(tableIndex);
					}
					else if (current >= 'A' && current <= 'Z')
					{
						tableIndex = current - 'A' + 30;
						table = GetStripStrings(tableIndex);
					}

					// Empty tables fall straight through to the literal path below.
					if (table != null && table.Length > 0)
					{
						int entryIndex = 0;
						int matchLength = 0;
						// The first matching entry wins, not the longest, so an entry that another
						// entry starts with must come after it; "ErrorCodes" is listed before
						// "ErrorCode" for this reason. An entry can only match if it begins with
						// its table's letter, and input bytes are compared with chars, so entries
						// must be plain ASCII.
						foreach (string entry in table)
						{
							matched = true;
							for (int k = 0; k < entry.Length; k++)
							{
								// The bounds check stops a partial match at the end of the input
								// from reading past length.
								if (pos + k >= length || input[pos + k] != entry[k])
								{
									matched = false;
									break;
								}
							}
							if (matched)
							{
								matchLength = entry.Length;
								break;
							}
							// entryIndex is the entry's position in its table and is written as
							// one byte. A table may therefore hold at most 256 entries, and its
							// order must match the decoder's copy.
							entryIndex++;
						}
						if (matched)
						{
							// A match ends any open literal run, so its count is back-filled
							// before the two code bytes are written.
							if (inLiteralRun)
							{
								inLiteralRun = false;
								output[runHeaderPos] = (byte)runLength;
							}
							// For example, input "areaID=5" matches stripStringsa[0] and gives
							// bytes 128, 0. Then '=' and '5' form a literal run written as 2, '=',
							// '5', for 9 bytes in total with the 4-byte length.
							output[outPos++] = (byte)(tableIndex | 128);
							output[outPos++] = (byte)entryIndex;
							pos += matchLength;
						}
					}

					// Unmatched bytes, including letters whose table had no matching entry here,
					// are copied as literals.
					if (!matched)
					{
						if (!inLiteralRun)
						{
							runHeaderPos = outPos;
							output[outPos++] = 0;
							runLength = 0;
							inLiteralRun = true;
						}
						output[outPos++] = current;
						pos++;
						runLength++;
						// A run is closed at 127 bytes so its count stays below 128 and can't be
						// mistaken for a table code. It is also closed at end of input so the last
						// count byte is never left as 0.
						if (runLength == 127 || pos >= length)
						{
							output[runHeaderPos] = (byte)runLength;
							inLiteralRun = false;
						}
					}
				}
			}

			// Only the first outPos bytes of the oversized buffer are exposed.
			MemoryStream result = new MemoryStream(output, 0, outPos);
			source.Position = 0;
			source.Close();
			result.Position = 0;
			return result;
		}

		/// <summary>
		/// Reverses StripStream by reading the length header and optional hash, then expanding
		/// literal runs and table references. The decoded size must equal the declared length.
		/// Malformed input throws InvalidDataException. An empty source is returned itself, rewound
		/// and still open; otherwise the source is closed and a new stream is returned.
		/// </summary>
		public System.IO.Stream RebuildStream( Stream source, bool hash )
		{
			byte[] input = new byte[source.Length];
			byte[] output = null;
			int outputLength = 0;
			int storedHash = 0;
			int length = source.Read(input, 0, (int)source.Length);
			if (length > 0)
			{
				// pos starts past the 4-byte length, or past 8 bytes when a hash follows it.
				int pos = 4;
				if (length < (hash ? 8 : 4))
				{
					throw new InvalidDataException("Stripped stream header is truncated.");
				}
				outputLength = BitConverter.ToInt32(input, 0);
				if (outputLength < 0)
				{
					throw new InvalidDataException("Stripped stream has an invalid length.");
				}
				if (hash)
				{
					pos = 8;
					storedHash = BitConverter.ToInt32(input, 4);
				}
				MemoryStream decoded = new MemoryStream();
				// Each iteration consumes one record. A literal count of 0 is accepted and adds
				// nothing.
				while (pos < length)
				{
					byte code = input[pos++];
					// Codes of 128 and above are table references, and subtracting 128 gives the
					// index for GetStripStrings, so 160 maps to 32, the 'C' table. Indices 26 to
					// 29 and above 55 return null and are rejected. The position check rejects a
					// code in the last byte that has no entry index after it.
					if (code >= 128)
					{
						code -= 128;
						string[] table = GetStripStrings(code);
						if (table == null || pos >= length)
						{
							throw new InvalidDataException("Stripped stream contains an invalid table code.");
						}
						byte entryIndex = input[pos++];
						// Empty tables always fail this check, since any index is at least their
						// length of 0.
						if (entryIndex >= table.Length)
						{
							throw new InvalidDataException("Stripped stream contains an invalid table entry.");
						}
						string entry = table[entryIndex];
						// Checked before writing so the decoded data never grows past the length
						// header.
						if (decoded.Length + entry.Length > outputLength)
						{
							throw new InvalidDataException("Stripped stream exceeds its declared length.");
						}
						for (int i = 0; i < entry.Length; i++)
						{
							decoded.WriteByte((byte)entry[i]);
						}
					}
					else
					{
						// A literal run must fit both in the remaining input and in the declared
						// length. For example, with 3 bytes left after the count byte, a count of
						// 5 is rejected.
						if (code > length - pos || decoded.Length + code > outputLength)
						{
							throw new InvalidDataException("Stripped stream contains an invalid literal run.");
						}
						decoded.Write(input, pos, code);
						pos += code;
					}
				}
				// Catches input that ends early and leaves fewer bytes than the header declared.
				if (decoded.Length != outputLength)
				{
					throw new InvalidDataException("Stripped stream does not match its declared length.");
				}
				output = decoded.ToArray();
			}

			if (output != null)
			{
				MemoryStream result = new MemoryStream(output, 0, outputLength);
				source.Position = 0;
				source.Close();
				result.Position = 0;
				if (hash)
				{
					// Recomputes the hash over the same first 200 bytes at most that StripStream
					// hashed.
					int computedHash = CRC32.Compute(output, 0, Math.Min(200, output.Length));
					result.Position = 0;
					// On a mismatch no exception is raised. The returned stream is rebuilt from
					// output with the byte at index 24 set to 88.
					if (computedHash != storedHash)
					{
						result.Close();
						output[24] = 88;
						result = new MemoryStream(output, 0, outputLength);
						result.Position = 0;
					}
				}
				return result;
			}

			// Reached only for an empty source, which is what StripStream produces for empty
			// input. The caller gets the same stream back, still open.
			source.Position = 0;
			return source;
		}

		/// <summary>
		/// Maps a table index to its array: 0 to 25 for lowercase, 30 to 55 for uppercase, and null
		/// for anything else. Both StripStream and RebuildStream rely on this mapping, so changing
		/// a case number changes the encoded format.
		/// </summary>
		private string[] GetStripStrings( int index )
		{
			switch (index)
			{
				case 0: return stripStringsa;
				case 1: return stripStringsb;
				case 2: return stripStringsc;
				case 3: return stripStringsd;
				case 4: return stripStringse;
				case 5: return stripStringsf;
				case 6: return stripStringsg;
				case 7: return stripStringsh;
				case 8: return stripStringsi;
				case 9: return stripStringsj;
				case 10: return stripStringsk;
				case 11: return stripStringsl;
				case 12: return stripStringsm;
				case 13: return stripStringsn;
				case 14: return stripStringso;
				case 15: return stripStringsp;
				case 16: return stripStringsq;
				case 17: return stripStringsr;
				case 18: return stripStringss;
				case 19: return stripStringst;
				case 20: return stripStringsu;
				case 21: return stripStringsv;
				case 22: return stripStringsw;
				case 23: return stripStringsx;
				case 24: return stripStringsy;
				case 25: return stripStringsz;
				case 30: return stripStringsA;
				case 31: return stripStringsB;
				case 32: return stripStringsC;
				case 33: return stripStringsD;
				case 34: return stripStringsE;
				case 35: return stripStringsF;
				case 36: return stripStringsG;
				case 37: return stripStringsH;
				case 38: return stripStringsI;
				case 39: return stripStringsJ;
				case 40: return stripStringsK;
				case 41: return stripStringsL;
				case 42: return stripStringsM;
				case 43: return stripStringsN;
				case 44: return stripStringsO;
				case 45: return stripStringsP;
				case 46: return stripStringsQ;
				case 47: return stripStringsR;
				case 48: return stripStringsS;
				case 49: return stripStringsT;
				case 50: return stripStringsU;
				case 51: return stripStringsV;
				case 52: return stripStringsW;
				case 53: return stripStringsX;
				case 54: return stripStringsY;
				case 55: return stripStringsZ;
				default: return null;
			}
		}

		/// <summary>
		/// An entry's position in its array is its encoded index. Entries can be appended, but
		/// inserting, removing or reordering them breaks data encoded with the earlier order.
		/// </summary>
		string[] stripStringsA = new string[]{ "AreaUpdateListItem",
												  "ArmyReturnData",
												  "ArmyLootData",
												  "AIkiller ",
												  "AddCastleElement",
												  "AddUserToFavourites",
												  "ArmyAttack",
												  "AutoRepairCastle",
												  "AvatarData",
												  "ADD_ATTACKTARGET_FAVOURITE",
												  "ADD_STOCKEXCHANGE_FAVOURITE",
												  "ADD_TRADE_FAVOURITE" };

		string[] stripStringsB = new string[]{	"BattleHonourData",
												  "BreakLiegeLord",
												  "BreakVassalage",
												  "BuyResearchPoint",
												  "BuyVillage" };

		string[] stripStringsC = new string[]{  "CommonTypes",
												  "Common_ReturnData",
												  "Culture=neutral",
												  "CardData",
												  "CampCastleElement",
												  "CancelCastleAttack",
												  "CancelDeleteVillageBuilding",
												  "CancelInterdiction",
												  "CapitalFlagChangeInfo",
												  "CastleElement",
												  "ChangeCastleElementAggressiveDefender",
												  "ChangeFactionMotto",
												  "ChangeFaction",
												  "Chat_Login",
												  "Chat_Logout",
												  "Chat_MarkParishTextRead",
												  "Chat_ReceiveParishText",
												  "Chat_ReceiveText",
												  "Chat_RoomID",
												  "Chat_SendParishText",
												  "Chat_SendText",
												  "Chat_SetReceivingState",
												  "Chat_TextEntry",
												  "Chat_UserInRoom",
												  "CheatAddTroops",
												  "CompleteVillageCastle",
												  "CounterSpyInfo",
												  "CreateFactionRelationship",
												  "CreateFaction",
												  "CreateForum",
												  "CreateHouseRelationship",
												  "CreateMailFolder",
												  "CreateNewUser",
												  "ChatServerInterface",
												  "Collections.Generic.List" };

		string[] stripStringsD = new string[]{ 	"DateTime",
												  "DeleteCastleElement",
												  "DeleteForumPost",
												  "DeleteForumThread",
												  "DeleteForum",
												  "DeleteMailThread",
												  "DeleteReports",
												  "DeleteVillageBuilding",
												  "DisbandFaction",
												  "DisbandPeople",
												  "DisbandTroops",
												  "DoResearch",
												  "DonateCapitalGoods",
												  "Drawing.Point",
												  "Drawing" };

		string[] stripStringsE = new string[]{	"ErrorCodes",
												  "ErrorCode",
												  "EditForumPost",
												  "ElectionInfo",
												  "ExtendedLeaderboardInfo" };

		string[] stripStringsF = new string[]{	"FactionChangeMemberStatus",
												  "FactionData",
												  "FactionInviteData",
												  "FactionLeaderVote",
												  "FactionLeaderboardInfo",
												  "FactionLeadershipVote",
												  "FactionLeave",
												  "FactionMemberData",
												  "FactionReplyToInvite",
												  "FactionSendInvite",
												  "FactionWithdrawInvite",
												  "FlagMailRead",
												  "ForumInfo",
												  "ForumPost",
												  "ForumThreadInfo",
												  "ForwardReport",
												  "FullTick" };

		string[] stripStringsG = new string[]{	"GameOptionsData",
												  "GenericVillageHistoryData",
												  "GetActivePeople",
												  "GetActiveTraders",
												  "GetAdminStats",
												  "GetAllVillageOwnerFactions",
												  "GetAreaFactionChanges",
												  "GetArmyData",
												  "GetBattleHonourRating",
												  "GetCapitalBarracksSpace",
												  "GetCastle",
												  "GetCountryElectionInfo",
												  "GetCountryFrontPageInfo",
												  "GetCountyElectionInfo",
												  "GetCountyFrontPageInfo",
												  "GetCurrentElectionInfo",
												  "GetExcommunicationStatus",
												  "GetFactionData",
												  "GetForumList",
												  "GetForumThreadList",
												  "GetForumThread",
												  "GetHistoricalData",
												  "GetIngameMessage",
												  "GetLoginHistory",
												  "GetMailFolders",
												  "GetMailRecipientsHistory",
												  "GetMailThreadList",
												  "GetMailThread",
												  "GetMailUserSearch",
												  "GetParishFrontPageInfo",
												  "GetParishMembersList",
												  "GetPreVassalInfo",
												  "GetProvinceElectionInfo",
												  "GetProvinceFrontPageInfo",
												  "GetReport",
												  "GetReportsList",
												  "GetResearchData",
												  "GetStockExchangeData",
												  "GetUserPeople",
												  "GetUserTraders",
												  "GetUserVillages",
												  "GetVassalArmyInfo",
												  "GetVassalRequestList",
												  "GetViewFactionData",
												  "GetViewHouseData",
												  "GetVillageBuildingsList",
												  "GetVillageFactionChanges",
												  "GetVillageInfoForDonateCapitalGoods",
												  "GetVillageNames",
												  "GetVillageRankTaxTree",
												  "GetVillageStartLocations",
												  "GiveForumAccess" };

		string[] stripStringsH = new string[]{	"HandleVassalRequest",
												  "HouseData",
												  "HouseLeaderboardInfo",
												  "HouseVoteData",
												  "HouseVoteHouseLeader",
												  "HouseVote" };

		string[] stripStringsI = new string[]{	"Int32",
												  "IChatService" };

		/// <summary>
		/// Empty tables mean bytes with these letters are always copied as literals.
		/// </summary>
		string[] stripStringsJ = new string[]{};
		string[] stripStringsK = new string[]{};
		string[] stripStringsL = new string[]{	"LoginLeaderData",
												  "LoginLeadersInfo",
												  "LastLogin",
												  "LaunchCastleAttack",
												  "LeaderBoard",
												  "LeaveHouse",
												  "LogOut",
												  "LoginHistoryInfo",
												  "LoginUserGuid",
												  "LoginUser" };

		string[] stripStringsM = new string[]{	"MailFolderItem",
												  "MailItem",
												  "MailThreadItem",
												  "MailThreadListItem",
												  "MakeCountryVote",
												  "MakeCountyVote",
												  "MakeParishVote",
												  "MakePeople",
												  "MakeProvinceVote",
												  "MakeTroop",
												  "ManageReportFolders",
												  "MarketTraderData",
												  "MemorizeCastleTroops",
												  "MoveToMailFolder",
												  "MoveVillageBuilding" };

		string[] stripStringsN = new string[]{	"NameUpdateListItem",
												  "NewForumThread",
												  "NewsReportEntry" };

		string[] stripStringsO = new string[]{};

		/// <summary>
		/// "PublicKeyToken=null" must precede "PublicKeyToken=" to be chosen.
		/// "ParishFlagLoginLeaderboardInfo" appears twice: it is always encoded as index 2, while
		/// index 4 still decodes to the same text.
		/// </summary>
		string[] stripStringsP = new string[]{	"PublicKeyToken=null",
												  "PublicKeyToken=",
												  "ParishFlagLoginLeaderboardInfo",
												  "ParishFlagLeaderboardInfo",
												  "ParishFlagLoginLeaderboardInfo",
												  "ParishMember",
												  "ParishMemberData",
												  "ParishTaxCalc",
												  "ParishWallDetailInfo",
												  "PersonData",
												  "PlaceVillageBuilding",
												  "PopEventData",
												  "PopFeederEventData",
												  "PostToForumThread",
												  "PreAttackSetup" };

		string[] stripStringsQ = new string[]{};

		string[] stripStringsR = new string[]{	"ReturnType",
												  "ReportListItem",
												  "RemoveMailFolder",
												  "ReportFilterList",
												  "ReportMail",
												  "ResearchData",
												  "ResendVerificationEmail",
												  "RestoreCastleTroops",
												  "RetrieveArmyFromGarrison",
												  "RetrieveAttackResult",
												  "RetrievePeople",
												  "RetrieveStats",
												  "RetrieveTroopsFromVassal",
												  "RetrieveVillageUserInfo",
												  "ReturnReinforcements",
												  "REMOVE_ATTACKTARGET_FAVOURITE",
												  "REMOVE_STOCKEXCHANGE_FAVOURITE",
												  "REMOVE_TRADE_FAVOURITE",
												  "Runtime.Remoting.Messaging.LogicalCallContext"};
	    /// <summary>
	    /// "System.Guid" precedes "System" for the same first-match reason. Spaces and commas
	    /// inside entries are matched byte for byte like any other ASCII character.
	    /// </summary>
	    string[] stripStringsS = new string[]{	"ServerInterface.IService, ServerInterface",
												  "System.Guid",
												  "System",
												  "SelfJoinHouse",
												  "SendMail",
												  "SendMarketResources",
												  "SendPeople",
												  "SendReinforcements",
												  "SendScouts",
												  "SendTroopsToCapital",
												  "SendTroopsToVassal",
												  "SendVassalRequest",
												  "SetAdminMessage",
												  "SetCapitalTaxRate",
												  "SetHighestArmySeen",
												  "SetStartingCounty",
												  "SpecialVillageInfo",
												  "SpyCommand",
												  "SpyGetArmyInfo",
												  "SpyGetResearchInfo",
												  "SpyGetVillageResourceInfo",
												  "StandDownAsParishDespot",
												  "StandInElection",
												  "StockExchangeTrade",
												  "Search" };
		string[] stripStringsT = new string[]{	"TotalTroops",
												  "TouchHouseVisitDate" };
		string[] stripStringsU = new string[]{	"UpdateCurrentCards",
												  "UpdateReportFilters",
												  "UpdateSelectedTitheType",
												  "UpdateUserOptions",
												  "UpdateVillageFavourites",
												  "UpdateVillageResourcesInfo",
												  "UpgradeRank",
												  "UploadAvatar",
												  "UserInfo" };
		string[] stripStringsV = new string[]{	"Version=1.0.0.0",
												  "Version=2.0.0.0",
												  "Version=",
												  "VassalInfo",
												  "VassalInfo",
												  "VassalRequestInfo",
												  "VassalSendResources",
												  "ViewBattle",
												  "ViewCastle",
												  "VillageBuildingChangeRates",
												  "VillageBuildingCompleteDataRetrieval",
												  "VillageBuildingReturnData",
												  "VillageBuildingSetActive",
												  "VillageDonateInfo",
												  "VillageHoldBanquet",
												  "VillageName",
												  "VillageProduceWeapons",
												  "VillageRename",
												  "VillageResourceAndStatsReturnData",
												  "VoteInElection" };
		string[] stripStringsW = new string[]{	"WebPlayerInfo",
												  "WorldEventGeneratorData" };
		string[] stripStringsX = new string[]{};
		string[] stripStringsY = new string[]{};
		string[] stripStringsZ = new string[]{};

		/// <summary>
		/// Lowercase tables work like the uppercase ones. For example, "autoAttackBandit" comes
		/// before "autoAttack" so the longer name is matched when present.
		/// </summary>
		string[] stripStringsa = new string[]{ "areaID", "armyID", "aiPlayer", "attackType", "aleLevel", "applesLevel", "armourLevel", "abandoned", "access", "activeUsers", "active", "addedTime", "aggressiveDefender", "aleConsumption", "aleRationsLevel", "alreadyHasLiegeLord", "amount", "applesConsumption", "applications", "appliedToHouseID", "areaChanges", "areaType", "armsColour", "armyData", "armyHighestSeen", "attackMapSnapshot", "attackNumVillages", "attackerRank", "attackerResearchData", "attackingVillage", "attacks", "autoAttackBandit", "autoAttackWolf", "autoAttackAI", "autoTradeResource", "autoTradePercent", "autoAttack", "autoScout", "autoTrade", "availableCounties", "availableVotes", "avatarData"};
		string[] stripStringsb = new string[]{"breadLevel", "bowsLevel", "buildingTypeRansacked", "banditkiller", "banquetter", "battleHonourData", "bodyColour", "breadConsumption", "brewer", "buildingID", "buildingLocation", "buildingOrderNumber", "buildingType", "buildingTypesActive"};
		string[] stripStringsc = new string[]{"connectorID", "curTime", "captainsCommand", "carryingFlag", "cheeseLevel", "clothesLevel", "catapultLevel", "calcRate", "candidates", "capitalBuildingsBuilt", "capitalGold", "capitalResearchData", "capitalResourceLevels", "capitalTaxRate", "captainCreating", "captainCreationTime", "captainsCommand", "cardsExpiry", "castleMapSnapshot", "castleTroopsSnapshot", "changedTraders", "cheeseConsumption", "clientElementNumber", "commandType", "completionTime", "consumptionChangeTime", "consumptionChangeTimeNeeded", "consumptionLastTime", "counterSpyInfo", "countryFactions", "countryFlagChanges", "countryID", "countryMembers", "countryNames", "countryUpdateList", "countyFactions", "countyFlagChanges", "countyID", "countyMembers", "countyNames", "countyUpdateList", "createdTime", "curTime", "currentBarracksSpace", "currentCandidate", "currentCountryChangePos", "currentCountryFlagPos", "currentCountyChangePos", "currentCountyFlagPos", "currentFactionChangePos", "currentFaithPointsLevel", "currentFaithPointsRate", "currentGoldLevel", "currentGoldRate", "currentHonourLevel", "currentHonourRate", "currentParishFlagPos", "currentPoints", "currentProvinceChangePos", "currentProvinceFlagPos", "currentRegionChangePos", "currentSystemTime", "currentTime", "currentVillageChangePos", "currentVillageNameChangePos"};
		string[] stripStringsd = new string[]{"damageMapSnapshot", "dateJoined", "decline", "defencesLevel", "defenderNumVillages", "defenderRank", "defenderResearchData", "defendingVillage", "defender", "defense", "deletedElementNumber", "deletedFolderID", "deleting", "deletionTime", "despotID", "despotName", "detailedInfo", "duration"};
		string[] stripStringse = new string[]{"endTime", "effectiveAleRationsLevel", "effectiveRationsLevel", "elections", "elementID", "elementType", "elementType", "elements", "element", "eligible", "eventEffect", "eventID", "eventTime", "eventType", "excommunicated", "excommunicationEndTime", "excommunicationTime", "extendedInfo"};
		string[] stripStringsf = new string[]{"fishLevel", "furnitureLevel", "factionData", "factionID", "factionLeaderboard", "factionMotto", "factionNameAbrv", "factionName", "factionPoints", "factionname", "factionsList", "factions", "farmer", "feedInPig", "feedInRat", "feedInSnake", "feedInWolf", "feederID", "feetColour", "firstVotes", "fishConsumption", "floor", "folderIDs", "folderID", "folderNames", "folders", "forager", "foraging", "forumID", "forumInfo", "forumPosts", "forumThreadInfo", "forumTitle", "fullUpdate"};
		string[] stripStringsg = new string[]{"genericData", "goldCost", "goldLevels", "goldLevel", "gotCaptain", "gotEmployee"};
		string[] stripStringsh = new string[]{"homeVillageID", "hairColour", "handsColour", "headColour", "history", "honourCostOnCapture", "honourPerSecond", "honourRating", "houseID", "houseLeaderVote", "houseLeaderboard", "houseName", "housePoints", "houseRank", "housingCapacity"};
		string[] stripStringsi = new string[]{"ironLevel", "immigrationChangeTime", "interdictProtectionEndTime", "interdictionDate", "invalidTarget", "invites", "ipAddress"};
		string[] stripStringsj = new string[]{"journeyTime"};
		string[] stripStringsk = new string[]{"keepLevel"};
		string[] stripStringsl = new string[]{"lootType", "lootLevel", "lootData", "lastBanquetDate", "lastBanquetHonour", "lastBanquetStored", "lastBattleDate", "lastBattleHonour", "lastBattleStored", "lastCalcTime", "lastCapitalTaxRate", "lastCastleTime", "lastDataLevel", "lastDate", "lastHouseDate", "lastSpyTime", "lastTaxRate", "lastTime", "lastTitheAmount", "lastTitheDate", "lastTitheType", "lastTroopTime", "leaderBoardTime", "leaderChanged", "leaderFactionID", "leaderID", "leaderName", "leaderUserID", "leaderUserName", "leadingFactionID", "legsColour", "liegeLordInfo", "liegeLordRequestedResource", "liegeLordVillageID"};
		string[] stripStringsm = new string[]{"m_success", "m_flags", "m_errorCode", "m_errorID", "mapTerrain", "meatLevel", "metalwareLevel", "m_admin", "m_adminMessage", "m_attackTargetFavourites", "m_attackTargetHistory", "m_avatarData", "m_cardData", "m_currentTime", "m_gameOptions", "m_gameStartDate", "m_houseData", "m_houseVoteData", "m_ipAddress", "m_leaderInfo", "m_maintenanceMessage", "m_realName", "m_reportFilters", "m_requiresVerification", "m_researchData", "m_sessionID", "m_showAdminMessage", "m_stockExchangeFavourites", "m_stockExchangeHistory", "m_tradeVillageFavourites", "m_tradeVillageHistory", "m_userFactionID", "m_userID", "m_userName", "m_villageBuildingData", "m_villageLayoutData", "m_worldData", "m_worldID", "m_worldIdentity", "mailFavourites", "mailFolderID", "mailID", "mailThreadID", "mailTime", "mailTimeAsDouble", "mailUsersHistory", "mailUsersSearch", "male", "mapID", "mapType", "mapVariant", "marketTraders", "maxPerParish", "meatConsumption", "members", "message", "myRequestedResource"};
		/// <summary>
		/// The largest table, but it stays well under the 256-entry limit that the one-byte entry
		/// index allows.
		/// </summary>
		string[] stripStringsn = new string[]{"newFactionID", "newOwnerID", "newName", "negativeVotes", "newFactionID", "newPostText", "newVotesReceived", "nextElectionDate", "nextElectionTime", "nextTime", "nextWeaponsCheck", "numArchersIn", "numArchersInCastle", "numArchersOut", "numAttackingTroops_Archers", "numAttackingTroops_Catapults", "numAttackingTroops_Peasants", "numAttackingTroops_Pikemen", "numAttackingTroops_Swordsmen", "numCatapultsIn", "numCatapultsOut", "numCounties", "numCountries", "numCountryFlags", "numCountyFlags", "numEnrouteTroops_Archers", "numEnrouteTroops_Catapults", "numEnrouteTroops_Peasants", "numEnrouteTroops_Pikemen", "numEnrouteTroops_Swordsmen", "numFactions", "numFlags", "numFoodTypesEaten", "numIndividualEvents", "numNegativeBuildings", "numOfActiveChildrenAreas", "numParishFlags", "numParishFlags", "numPeasantsIn", "numPeasantsInCastle", "numPeasantsOut", "numPikemenIn", "numPikemenInCastle", "numPikemenOut", "numPopularityBuildings", "numPositiveBuildings", "numPosts", "numProvinceFlags", "numProvinces", "numReadPosts", "numRegions", "numSpareVotes", "numStationedTroops_Archers", "numStationedTroops_Archers", "numStationedTroops_Catapults", "numStationedTroops_Catapults", "numStationedTroops_Peasants", "numStationedTroops_Peasants", "numStationedTroops_Pikemen", "numStationedTroops_Pikemen", "numStationedTroops_Swordsmen", "numStationedTroops_Swordsmen", "numSwordsmenInCastle", "numSwordsmenIn", "numSwordsmenOut", "numTroops_Archers", "numTroops_Captains", "numTroops_Catapults", "numTroops_Peasants", "numTroops_Pikemen", "numTroops_Scouts", "numTroops_Swordsmen", "numTroops", "numVillageBuildings", "numVillages", "numVotesReceived", "numPeasants", "numArchers", "numPikemen", "numSwordsmen", "numCatapults", "numScouts" };
		string[] stripStringso = new string[]{"online", "origVotesReceived", "otherUserID", "otherUser", "ownedDate"};
		string[] stripStringsp = new string[]{"points", "parishFlagLeaderboard", "pillagePercent", "pitchLevel", "pikesLevel", "parentAttackingVillage", "parentCapitalTaxRate", "parishFlagChanges", "parishFlagLeaderBoard", "parishID", "parishMembers", "parishTaxInfo", "parishWallInfo", "peaceAttacker", "peaceTime", "peaceVillage", "people", "personID", "personType", "pillagePercent", "pillager", "plagueLevel", "popEventList", "popularityLevel", "positiveVotes", "postID", "postText", "postedTime", "premiumCardExpiry", "premiumCard", "priority", "productionEnd_Armour", "productionEnd_Bows", "productionEnd_Catapults", "productionEnd_Pikes", "productionEnd_Swords", "productionRate_Armour", "productionRate_Bows", "productionRate_Catapults", "productionRate_Pikes", "productionRate_Swords", "productionStart_Armour", "productionStart_Bows", "productionStart_Catapults", "productionStart_Pikes", "productionStart_Swords", "profanityFilter", "protectedAttacker", "protectedVillage", "provinceFactions", "provinceFlagChanges", "provinceID", "provinceMembers", "provinceNames", "provinceUpdateList"};
		string[] stripStringsq = new string[]{"questsActive", "questsCompleted", "QuestsAndTutorialInfo"};
		string[] stripStringsr = new string[]{"reinforcements", "reportID", "rankSubLevel", "rankTooHigh", "ransacker", "rationsLevel", "razeHonourCost", "readFilter", "readStatus", "regionFactions", "regionID", "regionNames", "regionName", "regionUpdateList", "reinforcementData", "reinforcement", "religion", "renamedName", "reportAboutUser", "reportAboutUser", "reportAboutUserID", "reportAboutUserID", "reportTime", "reportType", "reports", "requestMadeTime", "requesterUserID", "requesterUserName", "requesterVillageID", "requestsOfYou", "requestsYouveMade", "research_points", "researchData", "research_pointCount", "researchingType", "research_pointsBought", "research_queueSlotsAvailable", "research_queueEntries", "research_completionTime", "research", "resourceLevel", "resourceType", "resource", "returnData", "roomID", "roomType"};
		string[] stripStringss = new string[]{"special", "startTime", "snapshotID", "stoneLevel", "saltLevel", "spicesLevel", "silkLevel", "swordsLevel", "sameFaction", "sameHouse", "scouting", "secondVotes", "second", "selectedTitheType", "shouldersColour", "shoulder", "snapshotAvailable", "sourceVillage", "sparePeople", "spyCommandsDone", "standing", "startTime", "statsString", "status", "stockExchangeData", "stockpile", "storageLocation", "subject", "successStatus"};
		string[] stripStringst = new string[]{"travelFromVillageID", "targetVillageID", "transientID", "tabardColour", "tabard", "targetUserID", "targetUserName", "targetVillage", "targetVillageId", "targetVillageName", "taxLevel", "taxRate", "textID", "textList", "thirdVotes", "threadID", "threadRead", "threadTitle", "toBeMade_Armour", "toBeMade_Bows", "toBeMade_Catapults", "toBeMade_Pikes", "toBeMade_Swords", "torsoColour", "totalParishFlagPoints", "totalPeople", "totalPoints", "traderID", "traderState", "traders", "tradersJustStarting", "trader", "tutorialAction", "tutorialActive", "tutorialCommand", "tutorialCompleted", "tutorialStage"};
		string[] stripStringsu = new string[]{"underLevelLeaderID", "underLevelLeaderName", "unreadIDs", "updateBuildingData", "userActiveList", "userCapitals", "userFactionList", "userGoldList", "userGold", "userGoldRateList", "userHonourList", "userHonourRateList", "userHonour", "userIDList", "userNameList", "userName", "userNumVassalsList", "userNumVillagesList", "userPointsList", "userRankList", "userRank", "userVillageList", "userVillageNameList", "username", "usersActiveLastHour", "usersLogged24Hours", "usersLogged3Days", "usersLogged7Days", "usersLoggedIn", "userID"};
		string[] stripStringsv = new string[]{"vegLevel", "venisonLevel", "vassalArmyReturnData", "vassalReinforcements", "vassalUserID", "vassalUserName", "vassalVillageID", "vassals", "vegConsumption", "viewHonour", "viewOnly", "villageBuildings", "villageBuilding", "villageBuildingsChanged", "villageChangedNames", "villageConnecters", "villageID", "villageInfo", "villageNames", "villageName", "villageOwnerFactions", "villageResourcesAndStats", "villageUpdateList", "villages", "voteCap", "voteTotals", "votedID", "voterID", "votingAllowed"};
		string[] stripStringsw = new string[]{"woodLevel", "wineLevel", "wasAlreadyRead", "weaponColour", "weaponsmith", "weapon", "winner", "wolfsbane", "worldMapCachedData"};
		string[] stripStringsx = new string[]{};
		string[] stripStringsy = new string[]{"yourAllies", "yourEnemies", "yourFaction", "yourHouseAllies", "yourHouseEnemies", "yourLeaderVote"};
		string[] stripStringsz = new string[]{};
	}
}
