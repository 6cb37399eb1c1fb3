-- ZENTENOR database (SQL Server, T-SQL): sqlcmd -d DB -i schema.sql
CREATE TABLE Customers (
    id BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    company_name VARCHAR(255) NOT NULL,
    email_address VARCHAR(255) NOT NULL,
    keyword VARCHAR(255) NOT NULL,
    status INT NOT NULL,
    stage INT NOT NULL,
    classifier INT NOT NULL,
    [limit] INT NOT NULL,
    htmlreport VARBINARY(MAX) NULL
);

CREATE TABLE StatusTweet (
    id BIGINT NOT NULL PRIMARY KEY,
    id_str VARCHAR(32) NULL,
    created_at DATETIME NULL,
    text VARCHAR(MAX) NULL,
    text_processed VARCHAR(MAX) NULL,
    json VARCHAR(MAX) NULL,
    source VARCHAR(MAX) NULL,
    truncated BIT NULL,
    in_reply_to_status_id BIGINT NULL,
    in_reply_to_status_id_str VARCHAR(32) NULL,
    in_reply_to_user_id BIGINT NULL,
    in_reply_to_user_id_str VARCHAR(32) NULL,
    in_reply_to_screen_name VARCHAR(255) NULL,
    user_id BIGINT NULL,
    user_id_str VARCHAR(32) NULL,
    user_name VARCHAR(255) NULL,
    user_screen_name VARCHAR(255) NULL,
    user_location VARCHAR(255) NULL,
    user_followerscount BIGINT NULL,
    user_friendscount BIGINT NULL,
    user_language VARCHAR(16) NULL,
    retweet_count BIGINT NULL,
    filter_level VARCHAR(16) NULL,
    lang VARCHAR(16) NULL,
    customer_id BIGINT NOT NULL,
    classification DECIMAL(5,4) NULL
);

CREATE TABLE TwitterDataset (
    itemid BIGINT NOT NULL PRIMARY KEY,
    sentiment INT NOT NULL,
    sentimenttext VARCHAR(MAX) NOT NULL
);
