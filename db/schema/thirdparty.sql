-- Objects of the thirdparty area.

-- The provider's id of a training record (Oracle "assignmentRecordId_activityId", Syfadis "Syfadis_trainee_session").
alter table IdeaAsgn add column if not exists external_id varchar(255);

-- An external member (outside the customer's directory) and the external id of the API consumer that made the member
-- ("HCM_..." for Oracle, "SYFADIS_..." for Syfadis).
alter table Member add column if not exists is_external boolean not null default false;
alter table Member add column if not exists api_consumer_ext_id varchar(255);

-- A resource taken in a free session (no scheduled session needed), set by the resource and learning path editors.
alter table Idea add column if not exists is_session_libre boolean not null default false;
