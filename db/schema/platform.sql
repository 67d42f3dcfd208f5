-- Objects of the platform area.

-- Project settings saved from the back office (BusinessProject.Save).
alter table Project add column if not exists has_agreement boolean not null default false;
alter table Project add column if not exists has_guest_access boolean not null default false;

-- The platform's own consumer answers to the key of the APIConsumerKey setting (BusinessUser.CreateUser).
update Consumer set consumer_key = 'business-consumer-key' where consumer_id = 1;
