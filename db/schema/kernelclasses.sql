-- Tables and columns used only by the kernel classes (src/kernel, src/spoc, src/DataProviders, src/Dal), PostgreSQL.
create table if not exists Survey (
    survey_id serial primary key,
    project_id int not null,
    object_type varchar(50),
    object_id int,
    cdate timestamp not null default now()
);

create table if not exists SurveyChoice (
    choice_id serial primary key,
    survey_id int not null,
    label varchar(1000) not null
);

create table if not exists ConsumerLog (
    log_id serial primary key,
    consumer_id int,
    member_id int,
    action varchar(100) not null,
    object_id int,
    cdate timestamp not null default now()
);

alter table Idea add column if not exists parent_project_id int;

alter table Message add column if not exists reminder_on int not null default 0;
alter table Message add column if not exists reminder_unit varchar(20);
alter table Message add column if not exists reminder_value int;

alter table EventRegistration add column if not exists mandatory boolean;
