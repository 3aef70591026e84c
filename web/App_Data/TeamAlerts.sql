CREATE TABLE SubscriptionEmailGroup (
    Id int NOT NULL,
    SubscriptionId int NOT NULL PRIMARY KEY,
    DateCreated datetime NOT NULL,
    ProjectUserGroups nvarchar(4000) NOT NULL,
    WorkitemFields nvarchar(4000) NOT NULL,
    Emails nvarchar(4000) NOT NULL,
    RH nvarchar(256) NOT NULL
)
