public enum ServerErrorCode {
    /** WRITE Player does not have enough permission. Common for user to do something for guild/coalition. */
    ERROR_NO_PERMISSION = -2,
    /** WRITE The post request and guild data are out of sync. Client will receive this code and must refetch to get latest sequence number in order to do further post. */
    ERROR_TIME_OUT_OF_SYNC = -1,
    /** WRITE Unexpected error. */
    ERROR_UNKNOWN = 0,
    /** WRITE This probably only happens for iOS users running app for the first time. Just reload game would help. */
    ERROR_LOGIN_INVALID_VERSION = 1,
    /** WRITE Username is not unique. */
    ERROR_USER_CANNOT_CREATE = 2,
    /** DEPRECATED */
    ERROR_USER_CANNOT_LOGIN = 3,
    /** WRITE Server is being maintained, no new users / sessions are accepted. */
    ERROR_SERVER_MAINTENANCE = 4,
    /** WRITE Upgrade / training request costs more than what player has. */
    ERROR_NOT_ENOUGH_RESOURCE = 5,
    /** WRITE Upgrade a building requires some dependent building to reach certain level, e.g. Harvester - Castle. */
    ERROR_BUILDING_DEPENDENCY_MISSING = 6,
    /** WRITE Some other building is upgrading, and player cannot afford queue more than 2 buildings. */
    ERROR_BUILDING_CANNOT_UPGRADE = 7,
    /** WRITE Upgrade / cancel building request fails because a building cannot be dressed properly. */
    ERROR_BUILDING_INVALID_POSITION = 8,
    /** WRITE Build / train a building while existing another upgrade which uses the same builder. */
    ERROR_BUILDING_QUEUE_FULL = 9,
    /** WRITE Try to upgrade / cancel a non-existing building. */
    ERROR_BUILDING_NOT_EXISTS = 10,
    /** WRITE */
    ERROR_NOT_ENOUGH_GEM = 11,
    /** WRITE */
    ERROR_INVALID_TROOP_OPERATION_SOURCE = 12,
    /** WRITE */
    ERROR_INVALID_TROOP_OPERATION_TARGET = 13,
    /** WRITE Client sends wrong troop upgrade/downgrade request due to out of sync. All client actions are request driven, that means the client will block some information until get a response from server. Client blocked messages shouldn't affect the view appeared to user though. */
    ERROR_TROOP_NOT_ENOUGH_AMOUNT = 14,
    /** WRITE Upgrade, training troop done by non-ready building, e.g. train new troop while training in progress. */
    ERROR_BUILDING_NOT_READY = 15,
    /** WRITE Build / train a building while existing another upgrade which uses the same builder. */
    ERROR_BUILDING_NO_TRAINING_SPACE = 16,
    /** @deprecated */
    ERROR_BAG_INVALID_SLOT = 17,
    /** @deprecated */
    ERROR_BAG_SLOT_IS_OCCUPIED = 18,
    /** @deprecated */
    ERROR_BAG_IS_NOT_EMPTY = 19,
    /** @deprecated */
    ERROR_BAG_NOT_ENOUGH_AMOUNT = 20,
    /** WRITE */
    ERROR_USER_EMAIL_PASSWORD_MISMATCH = 21,
    /** WRITE */
    ERROR_USER_INVALID_EMAIL_PASSWORD = 22,
    /** WRITE */
    ERROR_USER_EMAIL_ALREADY_REGISTERED = 23,
    /** WRITE */
    ERROR_USER_INVALID_VERIFICATION_CODE = 24,
    /** WRITE */
    ERROR_USER_RESTORE_COOL_DOWN = 25,
    /** READ Player account got suspended / banned. Player received this error should expect game just froze. */
    ERROR_USER_INVALID_ACCOUNT_STATE = 26,
    /** WRITE Opposite of {@link ServerErrorCode#ERROR_USER_CANNOT_LOGIN} */
    ERROR_USER_ACCOUNT_NOT_EXISTS = 27,
    /** @deprecated */
    ERROR_BAG_NOT_ENOUGH_SLOT = 28,
    /** WRITE Activate buff while current one still running. */
    ERROR_BUFF_IN_COOLDOWN = 29,
    /** WRITE */
    ERROR_BUILDING_MAX_OUT = 30,
    /** WRITE Launch march exceed the limit set in #TECH_MARCH_SIZE. */
    ERROR_ARMY_MARCH_MAX_OUT = 31,
    /// <summary>
    /// This code has no description. Its value must still match the server's.
    /// </summary>
    ERROR_TELEPORT_INVALID_LOCATION = 32,
    /// <summary>
    /// This code has no description, but like the other codes its number is fixed.
    /// </summary>
    ERROR_MAIL_OUT_OF_STARS = 33,
    /** WRITE Username is not unique, use another one. */
    ERROR_USER_NAME_ALREADY_EXISTS = 34,
    /** WRITE Guild name is not unique, use another one. */
    ERROR_GUILD_NAME_ALREADY_EXISTS = 35,
    /** WRITE Guild's abbreviation is not unique, use another one. */
    ERROR_GUILD_SHORT_CODE_ALREADY_EXISTS = 36,
    /** WRITE Accept invitations or creation of new guild while in one. */
    ERROR_GUILD_ALREADY_JOINED = 37,
    /** @deprecated Tech requirement removed */
    ERROR_GUILD_CREATE_REQUIRE_TECH = 38,
    /// <summary>
    /// This code is undocumented. Keep its value aligned with the server.
    /// </summary>
    ERROR_SEARCH_TERM_TOO_SHORT = 39,
    /** DEPRECATED */
    ERROR_GUILD_NOT_ENOUGH_FAME = 40,
    /** WRITE Guild is set to close, and player cannot apply to join guild. */
    ERROR_GUILD_JOIN_CLOSED = 41,

    /** WRITE Guild membership not accepted, or member not found. */
    ERROR_GUILD_NO_PERMISSION = 42,
    /** WRITE */
    ERROR_GUILD_ALREADY_APPLIED = 43,
    /** WRITE */
    ERROR_GUILD_ALREADY_INVITED = 44,
    /** WRITE Try to invite a guildless user while he/she is in another guild. Event might be cached. */
    ERROR_GUILD_ALREADY_JOINED_OTHER = 45,
    /** WRITE Player can only broadcast message to guild member once a day. */
    ERROR_GUILD_BROADCAST_COOLDOWN = 46,
    /** WRITE Player cannot save more records than the limitation. */
    ERROR_MARK_SLOTS_MAX_OUT = 47,
    /** WRITE */
    ERROR_EMAIL_SYSTEM_DOWN = 48,
    /// <summary>
    /// This code is undocumented. Its number sits between the guild and attack codes and must not
    /// change.
    /// </summary>
    ERROR_ATTACK_NO_ARMY_NEARBY = 49,
    /** WRITE Cannot attack target under protection, shouldn't happen in production though. */
    ERROR_ATTACK_TARGET_UNDER_ATTACK = 50,
    /** WRITE Cannot attack target under protection, shouldn't happen in production though. */
    ERROR_ATTACK_TARGET_UNDER_SHIELD = 51,
    /** WRITE */
    ERROR_ATTACK_TARGET_INVALID = 52,
    /** WRITE Server cannot upload all attack records to game journal server. Player need not to retry attack. */
    ERROR_ATTACK_REPORT_UPLOAD_FAILED = 53,
    /** @deprecated Changed to report feature;  Flag set to true if target is a player that protects his city from known attack */
    ERROR_ATTACK_ANTI_SPY_ON = 54,
    /** WRITE */
    ERROR_USER_NAME_INVALID_CHARACTER = 55,
    /** WRITE Cannot create new guild due to the invalid guild name. */
    ERROR_GUILD_NAME_INVALID_CHARACTER = 56,
    /** WRITE Cannot create new guild due to the invalid guild short code, */
    ERROR_GUILD_SHORT_CODE_INVALID_CHARACTER = 57,
    /** WRITE */
    ERROR_TELEPORT_UNDER_ATTACK = 58,
    /** WRITE */
    ERROR_ATTACK_SOURCE_UNDER_ATTACK = 59,
    /** WRITE */
    ERROR_ATTACK_TARGET_MISSING = 60,
    /** WRITE */
    ERROR_HARVEST_UNDER_ATTACK = 61,
    /** WRITE */
    ERROR_MAIL_RECIPIENT_BLOCKED = 62,
    /** WRITE */
    ERROR_MAIL_SENDER_BLOCKED = 63,
    /** WRITE Character less than 6 in username of device's system language. */
    ERROR_USER_NAME_TOO_SHORT = 64,
    /** WRITE Building's current level reaches the highest level of current age. */
    ERROR_TECH_LEVEL_MAX_OUT = 65,
    /** WRITE Tech upgrading is in progress, no more tech level upgrade can proceed. */
    ERROR_TECH_NOT_READY = 66,
    /** WRITE Tech upgrading in progress or city upgrade fora age is in progress. */
    ERROR_TECH_QUEUE_FULL = 67,
    /** WRITE Temple cannot be built if there is already one in some other faction (halfway / final charging phase) */
    ERROR_TEMPLE_IN_OTHER_FACTION = 68,
    /** WRITE Teleport not allowed if the destination is already captured by some other faction. */
    ERROR_TELEPORT_IN_OTHER_FACTION = 69,
    /** WRITE Only guild member can attack Temple. */
    ERROR_TEMPLE_ATTACK_WITHOUT_GUILD = 70,
    /** WRITE */
    ERROR_BUILDING_NO_HEALING_SPACE = 71,
    /** @deprecated  */
    ERROR_USER_BANNED = 72,
    /** @deprecated  */
    ERROR_DEVICE_BANNED = 73,
    /** WRITE*/
    ERROR_GUILD_DIFFERENT_FACTION = 74,
    /** WRITE Currently not allowed to attack guild member. */
    ERROR_ATTACK_GUILD_MEMBER = 75,
    /** WRITE */
    ERROR_PAYMENT_INVALID_ITEM = 76,
    /** WRITE */
    ERROR_PAYMENT_INVALID = 77,
    /** WRITE */
    ERROR_PAYMENT_CONNECTION = 78,
    /** @deprecated, might come back soon */
    ERROR_FACTION_INVASION_DISABLED = 79,
    /** WRITE */
    ERROR_REPORT_OUT_OF_STARS = 80,
    /** WRITE Cannot attack target since there is already pending attack go to the same destination from the same source city. */
    ERROR_ATTACK_PENDING_ATTACK = 81,
    /** WRITE Cannot attack nor join temple because guild is already building its temple. */
    ERROR_GUILD_DIFFERENT_SERVER = 82,
    /** WRITE */
    ERROR_USER_MAX_FRIEND_GIFT = 83,
    /** WRITE */
    ERROR_USER_NOT_IN_GUILD = 84,
    /** WRITE Occurs when players delete guild because it suppose to ask player to leave guild first. */
    ERROR_USER_STILL_IN_GUILD = 85,
    /** WRITE */
    ERROR_VIDEO_ADS = 86,
    /** WRITE */
    ERROR_SPY_NO_SAGE = 87,
    /** WRITE */
    ERROR_BUILDING_NO_TROOP_CAPACITY = 88,
    /** WRITE */
    ERROR_ARMY_SIZE_MAX_OUT = 89,
    /** WRITE */
    ERROR_BUILDING_CANNOT_DESTROY = 90,
    /** WRITE */
    ERROR_USER_GIFT_PASS_DISABLED = 91,
    /** WRITE */
    ERROR_TELEPORT_NEAR_CITY = 92,
    /** WRITE */
    ERROR_SPY_TECH_NOT_READY = 93,
    /** WRITE */
    ERROR_ARMY_CANNOT_RETREAT = 94,
    /** WRITE */
    ERROR_ARMY_CROSS_KINGDOM = 95,
    /** WRITE */
    ERROR_TELEPORT_ARMY_IN_RETREAT = 96,


    /// <summary>
    /// This code is undocumented. The blank lines around it do not affect numbering, and it is 97.
    /// </summary>
    ERROR_ARMY_MAX_SPEED_UP = 97,

    /** WRITE */
    ERROR_TEMPLE_EXCEED_TROOP_CAPACITY = 98,

    /** WRITE */
    ERROR_REVIVE_NO_HOSPITAL = 99,

    /** WRITE */
    ERROR_REVIVE_NO_TECHNOLOGY = 100,

    /** WRITE */
    ERROR_REVIVE_ALREADY_REVIVED = 101,

    /** WRITE */
    ERROR_BUILDING_NO_HEALING_SLOT = 102,

    /** WRITE */
    ERROR_BUILDING_NO_TRAINING_SLOT = 103,

    /** WRITE */
    ERROR_SHOP_NEW_USER_GIFT_CLAIMED = 104,

    /** WRITE */
    ERROR_RELOCATION_ARMIES_OUTSIDE = 105,

    /** WRITE */
    ERROR_RELOCATION_IN_GUILD = 106,

    /** WRITE */
    ERROR_RELOCATION_CITY_LEVEL = 107,

    /** WRITE */
    ERROR_TELEPORT_RANDOM_FOREIGN = 108,

    /** WRITE */
    ERROR_CONTINENT_NOT_READY = 109,

    /** WRITE */
    ERROR_SHOP_SIGN_IN_GIFT_CLAIMED = 110,

    /** WRITE */
    ERROR_USER_ALREADY_REFERRED = 111,

    /** WRITE */
    ERROR_USER_REFERRER_NOT_FOUND = 112,

    /** WRITE */
    ERROR_CHAT_BANNED = 113,

    /** WRITE */
    ERROR_CHAT_ALREADY_REPORTED = 114,

    // Do not use, this is just a placeholder for the total count of enum value.
    ERROR_MAX_COUNT,

    // Keys of item and troop messages shown through Localization, not server errors.
    Item_CanNotUse = 1000,
    Item_Used,
    TeleportTitle,
    RandomTeleportContent,
    Bad_Use_Action,
    Bag_Redundunt_Buff,
    LevelUp,
    Troop_LevelUp,
    Troop_Level_Label,
    ERROR_INSUFFICIENT_CRYSTAL_TROOPS, ERROR_INSUFFICIENT_MITHRIL_TROOPS, ERROR_INSUFFICIENT_GOLD_TROOPS,
}
